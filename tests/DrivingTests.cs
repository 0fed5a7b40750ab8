/*
 * Checks manual driving in the study scene. A Space key held from before a trial moves nothing
 * until it is released and pressed again, both in practice and after a reset, while the Horizontal
 * axis turns the player.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class DrivingTests : SceneTest
{
    [Fact]
    public void ManualDrivingMovesOnlyAfterAFreshPressInTheTrialAndTurnsAtAnyTime()
    {
        var manager = Scenes.Study(false);
        var player = manager.playerAgent;
        Engine.SetKey(KeyCode.Space, true);
        Steps(1);
        manager.participantidfield.text = "7";
        manager.OnInputChanged();
        manager.OnPracticeGameClicked();
        var start = player.localPosition;
        Steps(3);
        Assert.Equal(start.x, player.localPosition.x);

        Engine.SetKey(KeyCode.Space, false);
        Steps(1);
        Engine.SetKey(KeyCode.Space, true);
        Steps(2);
        // Two frames after the fresh press, x has grown by 0.4.
        Assert.Equal(start.x + 0.4f, player.localPosition.x, 3);

        Engine.SetAxis("Horizontal", 1f);
        Steps(10);
        // Ten frames at axis 1 give a heading of -10°.
        Assert.Equal(-10f, Mathf.Atan2(player.forward.z, player.forward.x) * 180f / System.MathF.PI, 2);

        manager.ResetPracticeGame();
        Engine.SetAxis("Horizontal", 0f);
        start = player.localPosition;
        Steps(3);
        Assert.Equal(start.x, player.localPosition.x);
    }
}
