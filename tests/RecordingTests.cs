/*
 * Checks the single CSV file the AI study scene's DataRecorder writes around a second start call
 * and a stop.
 */
using System.IO;
using System.Linq;
using Xunit;

public class RecordingTests : SceneTest
{
    [Fact]
    public void DataRecorderWritesTheHeaderThenARowAStepIgnoresASecondStartAndWritesNothingAfterStop()
    {
        var manager = Scenes.AIStudy();
        var recorder = manager.GetComponent<DataRecorder>();
        Steps(5);
        recorder.InitializeDataRecording("second", Csv + "/", "header");
        Steps(1);
        recorder.StopDataRecording();
        Steps(3);

        var lines = File.ReadAllLines(Directory.GetFiles(Csv).Single());
        Assert.StartsWith("P1xpos,", lines[0]);
        // The header plus the 6 rows from the 5 and 1 steps; the 3 steps after the stop add none.
        Assert.Equal(7, lines.Length);
        Assert.All(lines, line => Assert.Equal(36, line.Split(',').Length));
    }
}
