/*
 * Runs the built Player as a process, as a user starts it, with a replay and typed commands, and
 * reads the screens it prints: the first after loading, then one after each command.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// Each test starts its own Player process, so no state carries over between tests; clicks and
/// waits rest on the stub's fixed 1000×800 screen and 0.02 s frame.
/// </summary>
public class ViewerTests {
	static Process Start(string replayPath) {
		var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
		foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Player.dll"), "-replay", replayPath })
			info.ArgumentList.Add(arg);
		return Process.Start(info);
	}

	/// <summary>
	/// Screen 0 is the load screen and screen i follows command i, because Program prints one block
	/// ending in a blank line after loading and after each line it reads; commands after Escape
	/// give no block.
	/// </summary>
	static string[] Run(string replayPath, params string[] commands) {
		using (Process player = Start(replayPath)) {
			// With no commands this still sends one empty line, which runs one more frame and
			// prints a second screen. Closing the input makes ReadLine return null, which ends the
			// Player's loop.
			player.StandardInput.Write(string.Join("\n", commands) + "\n");
			player.StandardInput.Close();
			// Standard error is read in the background, so a child that writes much to it cannot
			// fill the pipe and stall while standard output is read to its end.
			player.StandardError.ReadToEndAsync();
			string output = player.StandardOutput.ReadToEnd();
			Assert.True(player.WaitForExit(30000));
			return output.Split("\n\n", StringSplitOptions.RemoveEmptyEntries);
		}
	}

	/// <summary>
	/// Arguments are pasted into the XML unescaped, so callers pass ready fragments; Replay("",
	/// Walker) gives a 20 s game on a 100×100 map with one unit.
	/// </summary>
	static string Replay(string defenses, string units, string obstacles = "", string duration = "20", string map = "width=\"100\" height=\"100\"") {
		string file = Path.GetTempFileName();
		File.WriteAllText(file, "<game duration=\"" + duration + "\"><map " + map + "/><obstacles>" + obstacles + "</obstacles><defenses>" + defenses + "</defenses><units>" + units + "</units></game>");
		return file;
	}

	/// <summary>
	/// The assertions show that a keyframe at x 10, y 50 places its object at world (10, 0, -50).
	/// </summary>
	static string Key(string instant, string x, string y, string action = "") {
		return "<p instant=\"" + instant + "\" x=\"" + x + "\" y=\"" + y + "\" z=\"0\" " + action + "/>";
	}

	static string Unit(string keys, string radio = "1") { return "<u id=\"1\" radio=\"" + radio + "\">" + keys + "</u>"; }

	// A unit going from (10, 50) at 0 s to (30, 50) at 10 s.
	static readonly string Walker = Unit(Key("0", "10", "50") + Key("10", "30", "50"));

	// Each use of the viewer, from the start

	[Fact]
	public void LoadsTheSampleReplay() {
		string sample = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/Player/replay.xml"));
		string screen = Run(sample)[0];
		Assert.Contains("Debug text: Loaded " + sample, screen);
		Assert.Contains("Obstacle 1 at (20.0, 0.0, -30.0)", screen);
		Assert.Contains("Defense 0 at (50.0, 0.0, -50.0)", screen);
		Assert.Contains("Unit 1 at (10.0, 0.0, -90.0)", screen);
		// Resume rather than Pause shows that a loaded replay starts paused.
		Assert.Contains("Buttons: Resume | 1x | Reset | Reload", screen);
	}

	/// <summary>
	/// A failed load still leaves a working viewer, since P switches the button to Pause. A path
	/// whose folder is missing gets a different message from a missing file.
	/// </summary>
	[Fact]
	public void MissingFileIsShownAndTheProgramGoesOn() {
		string[] screens = Run("/tmp/no-such-replay.xml", "P");
		Assert.Contains("Debug text: Replay file not found", screens[0]);
		Assert.Contains("Buttons: Pause", screens[1]);
		Assert.Contains("Debug text: IOException source", Run("/no/such/folder/replay.xml")[0]);
	}

	/// <summary>
	/// wait 5 runs round(5 / 0.02) = 250 frames, so the walker is then halfway from x 10 to 30,
	/// printed as 20.0.
	/// </summary>
	[Fact]
	public void PlaybackMovesUnitsWithTheClock() {
		string screen = Run(Replay("", Walker), "P", "wait 5")[2];
		Assert.Contains("Timer text: 00:05", screen);
		Assert.Contains("Unit 1 at (20.0, 0.0, -50.0)", screen);
	}

	/// <summary>
	/// Click pixels count from the top-left. Program turns y 730 into 70 from the bottom, and
	/// GUI.Button turns it back to test its rect. Screen 4 still reads 00:01 because the click
	/// paused playback.
	/// </summary>
	[Fact]
	public void PauseByKeyAndButton() {
		string[] screens = Run(Replay("", Walker), "P", "wait 1", "click 950 730", "wait 2");
		Assert.Contains("Buttons: Pause", screens[1]);
		Assert.Contains("Buttons: Resume", screens[3]);
		Assert.Contains("Timer text: 00:01", screens[4]);
	}

	/// <summary>
	/// T works while paused. Screen 3 follows 2 s of frames at 1.5x, so the clock reads 3 s. Each
	/// further T steps the second button's label, and a click on that button at y 748 after 7.5x
	/// gives 1x.
	/// </summary>
	[Fact]
	public void SpeedCyclesAndScalesTheClock() {
		string[] screens = Run(Replay("", Walker), "T", "P", "wait 2", "T", "T", "T", "T", "click 950 748");
		Assert.Contains("Timer text: 00:03", screens[3]);
		string[] labels = screens.Skip(3).Select(s => s.Split('\n').First(l => l.StartsWith("Buttons")).Split(" | ")[1]).ToArray();
		Assert.Equal(new[] { "1.5x", "2.2x", "3.3x", "5x", "7.5x", "1x" }, labels);
	}

	/// <summary>
	/// The clock is back at 00:00 after R and after one 0.02 s frame following the reset button at
	/// y 767. Pause on screen 6 shows that reset leaves playback running.
	/// </summary>
	[Fact]
	public void ResetRewindsByKeyAndButton() {
		string[] screens = Run(Replay("", Walker), "P", "wait 5", "R", "wait 5", "click 950 767", "wait 0.02");
		Assert.Contains("Timer text: 00:00", screens[3]);
		Assert.Contains("Unit 1 at (10.0, 0.0, -50.0)", screens[3]);
		Assert.Contains("Timer text: 00:00", screens[6]);
		Assert.Contains("Buttons: Pause", screens[6]);
	}

	/// <summary>
	/// One second after Y, and after the reload button at y 787, playback is paused at 00:00 with
	/// the unit at its first keyframe. The single Unit 1 line shows that no old unit was left
	/// behind.
	/// </summary>
	[Fact]
	public void ReloadRereadsTheFilePaused() {
		string[] screens = Run(Replay("", Walker), "P", "wait 5", "Y", "wait 1", "P", "wait 1", "click 950 787", "wait 1");
		foreach (int i in new[] { 4, 8 }) {
			Assert.Contains("Buttons: Resume", screens[i]);
			Assert.Contains("Timer text: 00:00", screens[i]);
			Assert.Contains("Unit 1 at (10.0, 0.0, -50.0)", screens[i]);
			Assert.Single(screens[i].Split('\n'), l => l.StartsWith("Unit 1"));
		}
		// Each load closes the file again.
		string file = Replay("", Walker);
		// Input is flushed but kept open, so the Player stays alive while its files are listed;
		// three blank lines mark the load screen and the two Y screens.
		using (Process player = Start(file)) {
			player.StandardInput.Write("Y\nY\n");
			player.StandardInput.Flush();
			for (int blank = 0; blank < 3; )
				if (player.StandardOutput.ReadLine() == "") blank++;
			// Each entry under /proc/<pid>/fd links to a file the process holds open, so this
			// check needs Linux.
			Assert.DoesNotContain(Directory.GetFiles("/proc/" + player.Id + "/fd"), fd => new FileInfo(fd).LinkTarget == file);
			player.StandardInput.Close();
		}
	}

	[Fact]
	public void ClickSelectsAUnitAndEmptyGroundClears() {
		// Pixel 500 400 is the screen centre, whose ray runs along the camera's forward; pixel 100
		// 100 is expected to hit nothing, which clears the debug text.
		string[] screens = Run(Replay("", Unit(Key("0", "50", "50"))), "click 500 400", "click 100 100");
		Assert.Contains("Debug text: Unit 1\n", screens[1]);
		Assert.Contains("Debug text: \n", screens[2]);
	}

	[Fact]
	public void FKeyHidesAndShowsFps() {
		string[] screens = Run(Replay("", ""), "F", "F");
		// The line drops out because Print lists only enabled GUIText. The text shown again is the
		// one BuildScene set.
		Assert.DoesNotContain("FPS:", screens[1]);
		Assert.Contains("FPS: FPS", screens[2]);
	}

	[Fact]
	public void EscapeQuits() {
		// The quit flag ends the read loop before the next ReadLine, so only the load screen and
		// the Escape screen appear.
		Assert.Equal(2, Run(Replay("", ""), "Escape", "P", "P").Length);
	}

	[Fact]
	public void ShootingKeyframeFiresAShotThatVanishesAfterItsDistance() {
		string defense = "<d id=\"1\" type=\"1\" radio=\"1\" range=\"50\">" + Key("0", "50", "90") + Key("1", "50", "90", "action=\"1\" arg=\"1\"") + Key("20", "50", "90") + "</d>";
		// The shot fires at the 1 s keyframe, and at speed 30 it is some 15 units toward the unit
		// 0.5 s later, near z -75. Paused time leaves the line unchanged on screen 4, and 2.5 s
		// after firing the shot has passed its 50-unit range.
		string[] screens = Run(Replay(defense, Unit(Key("0", "50", "50") + Key("20", "50", "50"))), "P", "wait 1.5", "P", "wait 1", "P", "wait 2");
		string shot = screens[2].Split('\n').Single(l => l.StartsWith("Shot(Clone)"));
		// The third piece of the line split on ", " begins with z and ends at the first ")".
		float z = float.Parse(shot.Split(", ")[2].TrimEnd(')').Split(')')[0]);
		Assert.InRange(z, -85f, -60f);
		Assert.Contains(shot, screens[4]);
		Assert.DoesNotContain("Shot", screens[6]);
		// A shooting first keyframe fires once, not every frame.
		defense = "<d id=\"1\" type=\"1\" radio=\"1\" range=\"50\">" + Key("0", "50", "90", "action=\"1\" arg=\"1\"") + Key("20", "50", "90") + "</d>";
		screens = Run(Replay(defense, Unit(Key("0", "50", "50") + Key("20", "50", "50"))), "P", "wait 0.5");
		Assert.Single(screens[2].Split('\n'), l => l.StartsWith("Shot(Clone)"));
	}

	[Fact]
	public void UnitPastItsLastKeyframeExplodesOnceAndLeaves() {
		// The last keyframe is at 1 s. About 4 s in, the unit is gone and exactly one explosion
		// stays where it ended.
		string[] screens = Run(Replay("", Unit(Key("0", "50", "50") + Key("1", "50", "60"))), "P", "wait 2", "wait 2");
		Assert.DoesNotContain("Unit 1", screens[3]);
		Assert.Single(screens[3].Split('\n'), l => l.StartsWith("Explosion(Clone) at (50.0, 0.0, -60.0)"));
	}

	[Fact]
	public void CameraMovesAtTheEdgesAndByTheWheelWithinTheMap() {
		// The camera starts at (40, 80, -30). One move frame at pixel 995 (≥ 1000 - 10) pans 40 ×
		// 0.02 = 0.8, and wait 3 adds 120, clamped to 80. Pixel 5 795 pans toward x 0 and z -60.
		// Scroll 0.5 lowers the camera by 50 to 30, and the larger scrolls stop at 10 and at a
		// ZoomMax of 80.
		string[] screens = Run(Replay("", "", map: "width=\"80\" height=\"60\""), "move 995 400", "wait 3", "move 5 795", "wait 3", "scroll 0.5", "scroll 5", "scroll -5");
		Assert.Contains("Camera: (40.8, 80.0, -30.0)", screens[1]);
		Assert.Contains("Camera: (80.0, 80.0, -30.0)", screens[2]);
		Assert.Contains("Camera: (0.0, 80.0, -60.0)", screens[4]);
		Assert.Contains("Camera: (0.0, 30.0, -60.0)", screens[5]);
		Assert.Contains("Camera: (0.0, 10.0, -60.0)", screens[6]);
		Assert.Contains("Camera: (0.0, 80.0, -60.0)", screens[7]);
	}

	// The rules that playback rests on

	[Fact]
	public void NumbersUseACommaAndADotReadsZero() {
		// A comma reads as the decimal mark, so 12,5 gives 12.5, while 7.5 is expected to read as
		// 0.
		string screen = Run(Replay("", "", "<o id=\"1\" radio=\"1\" x=\"12,5\" y=\"20\" z=\"0\"/><o id=\"2\" radio=\"1\" x=\"7.5\" y=\"20\" z=\"0\"/>"))[0];
		Assert.Contains("Obstacle 1 at (12.5, 0.0, -20.0)", screen);
		Assert.Contains("Obstacle 2 at (0.0, 0.0, -20.0)", screen);
	}

	[Fact]
	public void DefenseMeshIsChosenByIdAndType() {
		string defenses = "<d id=\"0\" type=\"5\" radio=\"1\" range=\"5\" x=\"10\" y=\"10\" z=\"0\"/>"
			+ "<d id=\"3\" type=\"23\" radio=\"1\" range=\"5\" x=\"30\" y=\"10\" z=\"0\"/>"
			+ "<d id=\"4\" radio=\"1\" range=\"5\" x=\"50\" y=\"10\" z=\"0\"/>";
		string[] lines = Run(Replay(defenses, ""))[0].Split('\n');
		// Every defense mesh starts hidden, so each EndsWith check means that exactly this one
		// mesh is shown.
		Assert.Contains(lines, l => l.StartsWith("Defense 0 at (10.0, 0.0, -10.0)") && l.EndsWith(" showing DefenseMeshBase"));
		Assert.Contains(lines, l => l.StartsWith("Defense 3 at (30.0, 0.0, -10.0)") && l.EndsWith(" showing DefenseMesh3"));
		Assert.Contains(lines, l => l.StartsWith("Defense 4 at (50.0, 0.0, -10.0)") && l.EndsWith(" showing DefenseMesh"));
	}

	[Fact]
	public void UnitRadioOfZeroBecomesFive() {
		// 4 units to the side of the unit's centre, within a radio of 5.
		Assert.Contains("Debug text: Unit 1\n", Run(Replay("", Unit(Key("0", "50", "50"), "0")), "click 528 400")[1]);
	}

	[Fact]
	public void KeyframesWithAnotherActionAreDropped() {
		// wait 4.98 is 249 frames, stopping at or just short of the dropped 5 s keyframe at x 90,
		// so the unit is still halfway between x 10 and 30.
		string screen = Run(Replay("", Unit(Key("0", "10", "50") + Key("5", "90", "50", "action=\"2\" arg=\"1\"") + Key("10", "30", "50"))), "P", "wait 4.98")[2];
		Assert.Contains("Unit 1 at (20.0, 0.0, -50.0)", screen);
	}

	[Fact]
	public void PositionsBeforeAndBetweenKeyframes() {
		// No keyframe covers 0.5 s, so Unit 1 is absent. The expected 60.0 counts the P frame: 1 +
		// 25 + 149 = 175 frames give 3.5 s, halfway from x 40 at 3 s to x 80 at 4 s.
		string keys = Key("1", "10", "50") + Key("2", "20", "50") + Key("3", "40", "50") + Key("4", "80", "50") + Key("5", "90", "50");
		string[] screens = Run(Replay("", Unit(keys)), "P", "wait 0.5", "wait 2.98");
		Assert.DoesNotContain("Unit 1", screens[2]);
		Assert.Contains("Unit 1 at (60.0, 0.0, -50.0)", screens[3]);
	}

	[Fact]
	public void ClockShowsMinutesAndSeconds() {
		// A duration of 100 keeps the clock running past a minute. After five T presses the label
		// reads 7.5x.
		string[] screens = Run(Replay("", "", duration: "100"), "T", "T", "T", "T", "T", "P", "wait 8.5", "wait 1.5");
		Assert.Contains("Timer text: 01:04", screens[7]);
		Assert.Contains("Timer text: 01:16", screens[8]);
	}

	[Fact]
	public void PlaybackStopsAtTheDuration() {
		// The clock stops at 00:02, and the walker stays where it is at 2 s, a fifth of the way
		// from 10 to 30, at x 14.
		string screen = Run(Replay("", Walker, duration: "2"), "P", "wait 3")[2];
		Assert.Contains("Timer text: 00:02", screen);
		Assert.Contains("Unit 1 at (14.0, 0.0, -50.0)", screen);
	}
}
