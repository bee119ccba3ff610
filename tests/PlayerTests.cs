using UnityEngine;
using Xunit;

public class PlayerTests
{
    [Fact]
    public void P1_WalksOnTheFloorAndAWallStopsIt()
    {
        PlayerController player = null;
        Scene.Load(() => { Level.Floor(); Level.Wall(new Vector3(0, 1.5f, 4), new Vector3(4, 3, 1)); player = Level.Player(Vector3.zero); });

        Scene.Run(0.5f, KeyCode.W);
        Assert.InRange(player.transform.position.z, 2.3f, 2.6f);   // 5 m/s
        Assert.InRange(player.transform.position.y, -0.01f, 0.05f);
        Assert.True(player.IsGrounded);

        Scene.Run(1f, KeyCode.W);
        Assert.InRange(player.transform.position.z, 2.9f, 3.01f);  // wall face at 3.5, radius 0.5
    }

    [Fact]
    public void P11_WalkingIntoAKillZoneKillsThePlayer()
    {
        PlayerController player = null;
        Scene.Load(() => { Level.Floor(); player = Level.Player(Vector3.zero); Level.KillZone(new Vector3(0, 0.5f, 4)); });

        Scene.Run(1f, KeyCode.W);

        Assert.True(player.IsDead);
        Assert.Equal(0f, player.CurrentHealth);
        Assert.Contains(AudioSource.clipsAtPoint, c => c.clip.name == "deathSound");
    }
}
