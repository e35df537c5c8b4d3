/*
 * Plays whole runs of the game through GameScene commands, on small levels that Play writes to a
 * temporary file, then checks the player's radius, angle, offset and visibility, the level
 * position, the scores and the saved preferences. Each test starts a fresh scene with Play.Start,
 * and Do fails the test at the first command that Run refuses. Runs open with "play" and "wait 4",
 * after which the player stands at the spawn exit that Play.Level puts at angle 140. A radius near
 * 38.5 means the outer track and one near 30 means the inner track.
 */
using UnityEngine;
using System.IO;
using Xunit;

/// <summary>One test a job, played through typed commands.</summary>
public class JobTests
{
    [Fact]
    public void MenuDemoCirclesAtTrackRadius()
    {
        GameScene s = Play.Start(Play.Level(""));
        s.Do("menu", "wait 51");
        // An exact radius here, unlike the ranges used once "play" has started and the player
        // rolls on the track.
        Assert.Equal(38.5f, s.Radius, 2);
        Assert.Equal(30.0f, s.m_Level.Position, 1);
        Assert.Equal(0.0f, s.Offset, 2);
    }

    [Fact]
    public void PlaySpawnsAtTeleportOneAndRollsOnTheTrack()
    {
        GameScene s = Play.Start(Play.Level(""));
        s.Do("play", "wait 4");
        Assert.Equal(140.0f, s.Angle, 1);
        s.Do("wait 100");
        Assert.InRange(s.Radius, 38.45f, 39.2f);
        Assert.InRange(s.m_Level.Position, 60, 66);
        Assert.InRange(s.Offset, -0.5f, 0.5f);
        Assert.True(s.Shown);
    }

    [Fact]
    public void JumpFlipsGravityBuffersAnAirPressAndSideControlSwapsKeys()
    {
        GameScene s = Play.Start(Play.Level(""));
        s.Do("play", "wait 30", "space", "wait 20");
        Assert.InRange(s.Radius, 29.7f, 30.2f);

        // Pressed again before landing on the outer track: it jumps back on landing.
        s.Do("space", "wait 2", "space", "wait 20");
        Assert.InRange(s.Radius, 29.7f, 30.2f);

        // Setting the flag directly swaps the keys. Ctrl now jumps, shown by the return to the
        // outer track, and space now switches colour, shown by m_IsRed turning false.
        s.m_Game.m_SideControl = true;
        s.Do("ctrl", "wait 20");
        Assert.InRange(s.Radius, 38.45f, 39.2f);
        Assert.True(s.m_Player.m_IsRed);
        s.Do("space");
        Assert.False(s.m_Player.m_IsRed);
    }

    [Fact]
    public void ColourSwapPassesTheOtherColourAndOverchargesInsideTheNew()
    {
        string Level = Play.Level(Play.Piece("Blue", 170, 34.1f, 10, 12) + Play.Wall("Red", 210));
        GameScene s = Play.Start(Level);
        // The ctrl is pressed while the player is at the blue piece across the gap at 170, and the
        // angle then holds still within 0.01 for ten waits.
        s.Do("play", "wait 4", "wait 50", "ctrl", "wait 1");
        float fFrozen = s.Angle;
        s.Do("wait 10");
        Assert.Equal(fFrozen, s.Angle, 2);

        // The second ctrl makes the player red again. It then moves on and is held at the red wall
        // at 210, ending between 200 and 208 and pushed well off the track centre.
        s.Do("ctrl", "wait 40");
        Assert.True(s.m_Player.m_IsRed);
        Assert.InRange(s.Angle, 180, 200);
        s.Do("wait 60");
        Assert.InRange(s.Angle, 200, 208);
        Assert.True(s.Offset < -5);

        // The same level without the second ctrl: the player is still shown after 70 waits but is
        // gone ten waits later.
        s = Play.Start(Level);
        s.Do("play", "wait 4", "wait 50", "ctrl", "wait 70");
        Assert.True(s.Shown);
        s.Do("wait 10");
        Assert.False(s.Shown);
    }

    [Fact]
    public void CollectableIsCountedAndHidden()
    {
        // The collectable lies on the outer track's path at 160, a little past the spawn, so 50
        // waits are enough to reach it.
        GameScene s = Play.Start(Play.Level(Play.Piece("Collectable", 160, 38.5f, 1, 1)));
        s.Do("play", "wait 4", "wait 50");
        Assert.Equal(1, s.m_Player.GetCollectable());
        Assert.Empty(s.m_Level.GetAllVisibleCollectable());
    }

    [Fact]
    public void HeldBackFromHomeLosesScoreUntilBack()
    {
        GameScene s = Play.Start(Play.Level(Play.Wall("Red", 170)));
        s.Do("play", "wait 4", "wait 70");
        int iScore = s.m_Player.GetScore();
        // Held by a red wall of its own colour at 170, the player's score goes below zero and
        // keeps falling with every wait.
        Assert.True(iScore < 0);
        s.Do("wait 10");
        Assert.True(s.m_Player.GetScore() < iScore);

        // Ctrl changes the colour so the wall no longer holds the player, and once it is back, ten
        // waits leave the score unchanged.
        s.Do("ctrl", "wait 100");
        iScore = s.m_Player.GetScore();
        s.Do("wait 10");
        Assert.Equal(iScore, s.m_Player.GetScore());
    }

    [Fact]
    public void TutorialShowsOnceWhenPositionPassesIt()
    {
        GameScene s = Play.Start(Play.Level(Play.OnOuter("KillZone", 180)));
        s.Do("play", "wait 4", "wait 20");
        Assert.Null(s.m_Game.m_TutorialText);
        s.Do("wait 10");
        // Play.Start writes one tutorial, at position 20, and it appears only after the level
        // position passes that point.
        Assert.Equal("Jump", s.m_Game.m_TutorialText);

        s.m_Game.m_TutorialText = null;
        // After the kill zone at 180 rewinds the run and the player passes 20 again, the cleared
        // text stays null, so the tutorial is not shown a second time.
        s.Do("wait 250", "wait 30");
        Assert.True(s.m_Level.Position > 20);
        Assert.Null(s.m_Game.m_TutorialText);
    }

    [Fact]
    public void DeathRewindsToTeleportOneAndRestartsTheRun()
    {
        GameScene s = Play.Start(Play.Level(Play.Piece("Collectable", 155, 38.5f, 1, 1) + Play.OnOuter("KillZone", 170)));
        s.Do("play", "wait 4", "wait 40");
        Assert.Equal(1, s.m_Player.GetCollectable());
        s.Do("wait 10");
        Assert.False(s.Shown);
        s.Do("wait 150");
        // The death rewinds the level position to 5 to 7, resets the count and the score, shows
        // the collectable at 155 again and respawns the player at 145 to 155.
        Assert.InRange(s.m_Level.Position, 5, 7);
        Assert.Equal(0, s.m_Player.GetCollectable());
        Assert.Equal(0, s.m_Player.GetScore());
        Assert.Single(s.m_Level.GetAllVisibleCollectable());
        s.Do("wait 20");
        Assert.True(s.Shown);
        Assert.InRange(s.Angle, 145, 155);

        // Out of the allowed radius through a gap in the outer track, and out of the allowed angle
        // held back by a block of its own colour.
        s = Play.Start(Play.Level("", 160, 200));
        // Play.Level("", 160, 200) leaves out the outer pieces at 160, 180 and 200, so the player
        // falls through that gap.
        s.Do("play", "wait 4", "wait 60");
        Assert.False(s.Shown);
        s = Play.Start(Play.Level(Play.Wall("Red", 150)));
        s.Do("play", "wait 4", "wait 150");
        Assert.True(s.Shown);
        s.Do("wait 40");
        Assert.False(s.Shown);
    }

    [Fact]
    public void TeleportCarriesThePlayerToTheDestinationExit()
    {
        // The teleport wall has ID 3 and destination 2, and Play.Out places exit 2 at 250. The
        // player is hidden while carried, then reappears at 250 to 270 and keeps moving to larger
        // angles.
        GameScene s = Play.Start(Play.Level(Play.Wall("Teleport", 170, 3, 2) + Play.Out(2, 250)));
        s.Do("play", "wait 4", "wait 50");
        Assert.False(s.Shown);
        s.Do("wait 40");
        Assert.True(s.Shown);
        float fAngle = s.Angle;
        Assert.InRange(fAngle, 250, 270);
        s.Do("wait 10");
        Assert.True(s.Angle > fAngle);
    }

    [Fact]
    public void BouncePadFlipsGravityAndHidesUntilSpawn()
    {
        GameScene s = Play.Start(Play.Level(Play.Piece("BouncePad", 170, 39.9f, 4, 0.6f, 5)));
        s.Do("play", "wait 4", "wait 70");
        Assert.False(s.m_Player.m_NegGravity);
        Assert.InRange(s.Radius, 29.7f, 30.2f);
        // Active looks up "LevelManager/BouncePad 5", so a used pad is hidden until the next
        // "play" brings it back.
        Assert.False(s.Active("BouncePad 5"));
        s.Do("play");
        Assert.True(s.Active("BouncePad 5"));
    }

    [Fact]
    public void ReversersTurnTheRunBack()
    {
        // A bouncing one turns the run and flips gravity and stays, and its contact in the same
        // frame doesn't turn it again; a once one turns it back and hides.
        GameScene s = Play.Start(Play.Level(Play.OnOuter("ReverserBounce", 170, 9) + Play.OnInner("ReverserOnce", 150, 10)));
        s.Do("play", "wait 4", "wait 50");
        float fPosition = s.m_Level.Position;
        s.Do("wait 10");
        // A falling position shows that the bouncing reverser at 170 turned the run. The later
        // rise shows that the once reverser at 150 turned it forward again.
        Assert.True(s.m_Level.Position < fPosition);
        Assert.False(s.m_Player.m_NegGravity);
        s.Do("wait 50");
        Assert.True(s.Active("ReverserBounce 9"));
        Assert.False(s.Active("ReverserOnce 10"));
        fPosition = s.m_Level.Position;
        s.Do("wait 10");
        Assert.True(s.m_Level.Position > fPosition);
    }

    [Fact]
    public void EndOfLevelRecordsBestAndOffersTheNextLevel()
    {
        string Level = Play.Level(Play.Piece("Collectable", 155, 38.5f, 1, 1) + Play.Wall("EndLevel", 180));
        GameScene s = Play.Start(Level, Play.Level(""));
        s.Do("play", "wait 4", "wait 70");
        Assert.True(s.m_Game.m_EndScreen.active);
        s.Do("wait 60");
        Assert.True(s.m_Game.m_EndScreenChoices.active);
        string Prefs = PlayerPrefs.path;
        PlayerPrefs.path = Prefs;
        // A best score of 10000 and a Current of 1 are saved for level 0 in the file that
        // Play.Start set.
        Assert.Equal(10000.0f, PlayerPrefs.GetFloat("Level 0 BestScore"));
        Assert.Equal(1, PlayerPrefs.GetInt("Level 0 Current"));

        s.Do("restart", "wait 10");
        Assert.Equal(0, s.m_Level.CurrentLevel);
        s.Do("wait 20");
        Assert.InRange(s.Angle, 145, 160);

        // "continue" loads the second level given to Play.Start, which is index 1, and stores a
        // Max key for it.
        s.Do("wait 70", "wait 60", "continue", "wait 10");
        Assert.Equal(1, s.m_Level.CurrentLevel);
        Assert.True(PlayerPrefs.HasKey("Level 1 Max"));
        s.Do("wait 20");
        Assert.InRange(s.Angle, 145, 160);

        s = Play.Start(Level);
        // "exit" returns to the menu demo, checked with the same values as the first test.
        s.Do("play", "wait 4", "wait 130", "exit", "wait 51");
        Assert.Equal(30.0f, s.m_Level.Position, 1);
        Assert.Equal(38.5f, s.Radius, 2);
    }
}
