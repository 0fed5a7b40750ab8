using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one static scene, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test gets its own data folder; Csv is where the study managers write.</summary>
public abstract class SceneTest
{
    protected readonly string Csv;

    protected SceneTest()
    {
        Application.dataPath = Directory.CreateTempSubdirectory("route-selection-").FullName;
        Csv = Application.dataPath + "/OutData/CSV";
    }

    protected static void Steps(int frames)
    {
        for (int i = 0; i < frames; i++) Engine.Step();
    }
}
