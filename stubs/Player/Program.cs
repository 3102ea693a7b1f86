/*
 * Does the engine's part for the replay viewer: builds in plain code the scene that the Unity
 * editor would hold (prefabs, texts, terrain, camera), runs the frame loop, reads typed commands
 * from standard input, one a line, and prints the screen as text after each.
 */
using System;
using System.Linq;
using UnityEngine;

static class Program {
	static void Main() {
		BuildScene();
		var own = Engine.scene.ToList();
		// One frame starts GameEngine, which loads the replay; the next places what it loaded.
		Frames(2);
		Print(own);
		string line;
		while (!Engine.quit && (line = Console.ReadLine()) != null) {
			string[] word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			int frames = 1;
			KeyCode key;
			if (word.Length == 0) {
			} else if (word[0] == "wait") {
				frames = Math.Max(1, (int)Math.Round(float.Parse(word[1]) / Time.deltaTime));
			} else if (word[0] == "scroll") {
				Input.scroll = float.Parse(word[1]);
			} else if (word[0] == "click" || word[0] == "move") {
				Input.mousePosition = new Vector3(float.Parse(word[1]), Screen.height - float.Parse(word[2]), 0);
				Input.clicked = word[0] == "click";
			} else if (Enum.TryParse(word[0], out key)) {
				Input.released = key;
			}
			Frames(frames);
			Print(own);
		}
	}

	static void Frames(int count) {
		for (int i = 0; i < count && !Engine.quit; i++)
			Engine.Frame();
	}

	static void Print(System.Collections.Generic.List<GameObject> own) {
		foreach (GUIText t in Engine.Components<GUIText>().Where(t => t.enabled))
			Console.WriteLine(t.name + ": " + t.text);
		Console.WriteLine("Buttons: " + string.Join(" | ", Engine.buttons));
		Camera camera = Camera.main;
		Console.WriteLine("Camera: " + Format(camera.transform.position));
		foreach (GameObject g in Engine.scene.Where(g => !own.Contains(g) && !g.transform.parent && g.transform.position.y >= 0)) {
			Vector3 p = camera.WorldToScreenPoint(g.transform.position);
			var shown = g.transform.Cast<Transform>().Where(c => c.renderer && c.renderer.enabled).Select(c => c.name);
			Console.WriteLine(g.name + " at " + Format(g.transform.position) + " pixel " + (int)p.x + " " + (int)(Screen.height - p.y) + " showing " + string.Join(" ", shown));
		}
		Console.WriteLine();
	}

	static string Format(Vector3 v) { return "(" + v.x.ToString("0.0") + ", " + v.y.ToString("0.0") + ", " + v.z.ToString("0.0") + ")"; }

	static GameObject Make(string name, GameObject parent) {
		var g = new GameObject(name);
		if (parent) g.transform.parent = parent.transform;
		return g;
	}

	static GameObject Shooter(string name, GameObject shot, GameObject explosion) {
		GameObject g = Make(name, null);
		g.AddComponent<RecordableObject>();
		g.AddComponent<AudioSource>();
		Shoot shoot = g.AddComponent<Shoot>();
		shoot.shot = shot;
		shoot.explosion = explosion;
		shoot.shotSpawn = Make("ShotSpawn", g).transform;
		shoot.shotSpawn.localPosition = new Vector3(0, 1, 0);
		Make("Body", g).AddComponent<Collider>();
		Make("Range", g);
		return g;
	}

	static void BuildScene() {
		// Prefabs are assets: built first, then taken out of the scene.
		GameObject shot = Make("Shot", null);
		shot.AddComponent<Rigidbody>();
		shot.AddComponent<Done_Mover>().speed = 30;
		GameObject explosion = Make("Explosion", null);

		GameObject obstacle = Make("Obstacle", null);
		Make("Body", obstacle).AddComponent<Collider>();
		Make("ObstacleMesh2", obstacle).AddComponent<Renderer>();

		GameObject defense = Shooter("Defense", shot, explosion);
		foreach (string mesh in new[] { "", "Base" }.Concat(Enumerable.Range(0, 20).Select(n => n.ToString())))
			Make("DefenseMesh" + mesh, defense).AddComponent<Renderer>().enabled = false;

		GameObject unit = Shooter("Unit", shot, explosion);
		Make("AlienMesh1", unit).AddComponent<Renderer>();
		Engine.scene.Clear();

		Make("Debug text", null).AddComponent<GUIText>();
		Make("Timer text", null).AddComponent<GUIText>();
		Make("FPS", null).AddComponent<GUIText>().text = "FPS";
		Make("Terrain", null).AddComponent<Collider>();

		GameObject camera = Make("Main Camera", null);
		camera.AddComponent<Camera>();
		MouseRTS rts = camera.AddComponent<MouseRTS>();
		rts.MapWidth = rts.MapHeight = rts.ZoomMax = 100;
		camera.transform.position = new Vector3(50, 100, -50);
		camera.transform.rotation = Quaternion.AngleAxis(90, new Vector3(1, 0, 0));

		GameEngine engine = Make("Game Engine", null).AddComponent<GameEngine>();
		engine.timeFactor = 1;
		engine.obstaclePrefab = obstacle;
		engine.defensePrefab = defense;
		engine.unitPrefab = unit;
		engine.cameraNode = camera;
	}
}
