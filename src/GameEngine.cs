/*
 * Loads an XML replay and plays it back, with on-screen and keyboard controls. Start reads the
 * replay path from the command line, then LoadReplay builds obstacles, defenses and units, giving
 * each defense and unit keyframes through RecordableObject.addKey. Start then sizes the terrain
 * and camera to the map. Each unpaused frame, Update advances every defense and unit by the frame
 * time scaled by timeFactor until elapsed reaches duration. The static pause flag is shared with
 * Done_Mover, and Reset and Reload act on the object lists that LoadReplay fills.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Globalization;
using System.Xml;

public class GameEngine : MonoBehaviour {
	
	public GameObject defensePrefab, unitPrefab, obstaclePrefab;
	public GameObject cameraNode;
	public float timeFactor, duration, elapsed;
	
	public static float mapWidth=100f;
	public static float mapHeight=100f;
	
	private ArrayList units, defenses, obstacles;
	
	private GUIText debugText;
	private GUIText timerText;
	
	/// <summary>
	/// Replay numbers use a comma as the decimal mark, so "2,5" parses as 2.5.
	/// </summary>
	private static readonly NumberFormatInfo CommaSeparatorFormat = new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = "."};
	
	// Use this for initialization
	void Start () {
		elapsed=0f;
		// Playback always begins paused, also after a reload, because reloading runs Start again.
		pause=true;
		
		// The lists are replaced on every Start, so objects from a previous load are only reached
		// through deleteAll before this point.
		units = new ArrayList();
		defenses = new ArrayList();
		obstacles = new ArrayList();
		
		Debug.Log(System.Environment.CommandLine);
		
		GameObject info =GameObject.Find("Debug text");
		if (info != null) {
			debugText = info.guiText;
		}
		info = GameObject.Find("Timer text");
		if (info != null) {
			timerText = info.guiText;
			timerText.text="00:00";
		}
		
		string replay=string.Empty;
		
		string[] args = System.Environment.GetCommandLineArgs ();
        // If "-replay" appears more than once, the last one followed by a value wins. A trailing
        // "-replay" with nothing after it is ignored.
        for (int i = 0; i < args.Length; i++) {
			if (args[i]=="-replay") {
				if (i+1<args.Length) {
					replay=args[i+1];
				}
			}
		}
		
		if (replay==string.Empty) {
			// With no command-line argument, a fixed default path is tried.
			replay = "C:\\Users\\pelnorix\\Documents\\Visual Studio 2008\\Projects\\Asedio\\replay.txt";
		}
		
		Debug.Log("Replay: "+replay);
		if (debugText!=null) {
			debugText.text="Loading replay "+replay;
		}
		Console.WriteLine("Loading replay "+replay);
		
		try {
			LoadReplay(replay);
			
			GameObject terrain = GameObject.Find("Terrain");
			// The terrain's top face sits at height 0 and its centre at (w/2, -h/2), so it covers
			// x from 0 to w and z from -h to 0. A 100 by 100 map centres it at (50, -s/2, -50).
			terrain.transform.localScale=new Vector3(mapWidth, terrain.transform.localScale.y, mapHeight);
			terrain.transform.position=new Vector3(mapWidth*0.5f, terrain.transform.localScale.y*-0.5f, -mapHeight*0.5f);	
			
			// The map size is truncated to whole units for the camera controller, and zoom is
			// capped at the map width.
			Camera.main.GetComponent<MouseRTS>().MapWidth=(int)mapWidth;
			Camera.main.GetComponent<MouseRTS>().MapHeight=(int)mapHeight;
			Camera.main.GetComponent<MouseRTS>().ZoomMax=(int)mapWidth;
			Camera.main.transform.position = new Vector3(mapWidth*0.5f, mapWidth, -mapHeight*0.5f);
			
			if (debugText!=null) {
				debugText.text="Loaded "+replay;
			}
		}catch (System.IO.FileNotFoundException) {
			Debug.Log("Replay file not found");
			if (debugText!=null) {
				debugText.text="Replay file not found";
			}
			Console.WriteLine("Replay file not found");
		}catch (System.IO.IOException e) {
			if (e.Source!=null) {
				Debug.Log("IOException source: " + e.Source);
			}
			if (debugText!=null) {
				debugText.text="IOException source: " + e.Source;
			}
			throw;
		}
	}
	
	/// <summary>
	/// Destroy takes effect at the end of the frame. The lists themselves are not cleared here,
	/// because Start creates new ones.
	/// </summary>
	private void deleteAll() {
		for (int i=0;i<obstacles.Count;i++) {
			Destroy((GameObject)obstacles[i]);
		}
		for (int i=0;i<defenses.Count;i++) {
			Destroy((GameObject)defenses[i]);
		}
		for (int i=0;i<units.Count;i++) {
			Destroy((GameObject)units[i]);
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetKeyUp(KeyCode.Escape)) {
            Application.Quit();
        }
        // Y does the same as the Reload button: it destroys everything and reruns Start, rereading
        // the file.
        if (Input.GetKeyUp(KeyCode.Y)) {
            deleteAll();
			Start();
        }
        if (Input.GetKeyUp(KeyCode.P)) {
            pause=!pause;
        }
		// R does the same as the Reset button: it rewinds the clock and every recorded object but
		// leaves pause unchanged.
		if (Input.GetKeyUp(KeyCode.R)) {
            elapsed = 0f;
			for (int i=0;i<defenses.Count;i++) {
				((GameObject)defenses[i]).GetComponent<RecordableObject>().reset();
			}
			for (int i=0;i<units.Count;i++) {
				((GameObject)units[i]).GetComponent<RecordableObject>().reset();
			}
        }
		if (Input.GetKeyUp(KeyCode.T)) {
			// Speeds cycle 1, 1.5, 2.25, 3.375, about 5.06, about 7.59, and then about 11.39,
			// which exceeds 10 and wraps back to 1.
			timeFactor *= 1.5f;
			if (timeFactor >10f) {
				timeFactor=1f;
			}
		}
		if (Input.GetKeyUp(KeyCode.F)) {
			GameObject FPS = GameObject.Find("FPS");
			if (FPS !=null) {
				FPS.guiText.enabled = !FPS.guiText.enabled;
			}
		}
		
		if (!pause) {
			// Advancing stops once elapsed reaches duration, which can overshoot by one frame's
			// step. If the replay has no duration attribute, duration keeps its earlier or
			// inspector value.
			if (elapsed<duration) {
				for (int i=0;i<defenses.Count;i++) {
					((GameObject)defenses[i]).GetComponent<RecordableObject>().addTime(Time.deltaTime*timeFactor);    
				}
				for (int i=0;i<units.Count;i++) {
					((GameObject)units[i]).GetComponent<RecordableObject>().addTime(Time.deltaTime*timeFactor);
				}
				elapsed+=Time.deltaTime*timeFactor;
				
				// Formats the clock as mm:ss with zero padding. For example, elapsed 75.4 becomes
				// 75 s, then 1 min 15 s, shown as "01:15".
				int _timeSec = (int)elapsed;
				int _timeMin = _timeSec/60;
				_timeSec = _timeSec % 60;
				if (timerText==null) {
				}else if (_timeMin<10 && _timeSec<10) {
					timerText.text="0"+_timeMin+":0"+_timeSec;
				}else if (_timeMin<10) {
					timerText.text="0"+_timeMin+":"+_timeSec;
				}else if (_timeSec<10) {
					timerText.text=_timeMin+":0"+_timeSec;
				}else {
					timerText.text=_timeMin+":"+_timeSec;
				}
			}
		}
		
		if (Input.GetMouseButtonDown(0)) {
			RaycastHit hit;
			bool isHit = Physics.Raycast (Camera.main.ScreenPointToRay (Input.mousePosition), out hit);
	        if (isHit) {
				Debug.Log("Hit "+hit.transform.gameObject.name);
				// The raycast hits a child collider, so the parent's name is shown, such as "Unit
				// 3" as set in LoadReplay.
				if (debugText!=null && hit.transform.parent!=null) {
					debugText.text=hit.transform.parent.gameObject.name;
				}else if (debugText!=null) {
					debugText.text=string.Empty;
				}
			}else if (debugText!=null) {
				debugText.text=string.Empty;
			}
		}
	}
	
	// Returns the global scale of a game object.
	private Vector3 GetGlobalScale (GameObject obj) {
	    // Multiplies the reciprocals of every ancestor's local scale, leaving out the object's own
	    // scale. For example, ancestors scaled 2 and 4 give 1/8 on that axis. An ancestor with a
	    // zero scale on an axis gives infinity there.
	    var globalScale = Vector3.one;
	
	    Transform t = null;
	    if (obj.transform.parent) {
	         t = obj.transform.parent; 
	    }
	    
	    while (t) {
	        globalScale.x *= (1 /  t.localScale.x);
	        globalScale.y *= (1 /  t.localScale.y);
			globalScale.z *= (1 /  t.localScale.z);
			if (t.parent) {
				t = t.parent;
			}else {
				t=null;
			}
	    }
		
	    return globalScale;
	}
	
	private static float parseFloat(string value) {
		float val;
		// On failure TryParse leaves val at 0, so a missing format or a value written with a dot
		// decimal mark yields 0 instead of throwing.
		float.TryParse(value, NumberStyles.Float, CommaSeparatorFormat, out val);
		return val;
	}
	
	private void LoadReplay(string replay) {
		 using XmlTextReader reader = new XmlTextReader(replay);
		 // With no resolver set, external entities and DTDs are not fetched while the file is
		 // read.
		 reader.XmlResolver = null;
         reader.Read();
		
		XmlDocument xmldoc = new XmlDocument( );
		xmldoc.XmlResolver = null;
		xmldoc.Load( reader );
		
		if (xmldoc["game"]!=null && xmldoc["game"].Attributes["duration"]!=null) {
			duration = parseFloat(xmldoc["game"].Attributes["duration"].InnerText);
			Debug.Log("Game duration: "+xmldoc["game"].Attributes["duration"].InnerText);
			Console.WriteLine("Game duration: "+xmldoc["game"].Attributes["duration"].InnerText);
		}
		
		XmlNodeList mapNodeList = xmldoc.GetElementsByTagName( "map" );
		
		Debug.Log("Map width: "+mapNodeList[0].Attributes["width"].InnerText);
		// Width and height must be whole numbers, because int.Parse throws on a value such as
		// "100,5". Only the first map element is read.
		mapWidth= int.Parse(mapNodeList[0].Attributes["width"].InnerText);
		Debug.Log("Map height: "+mapNodeList[0].Attributes["height"].InnerText);
		mapHeight = int.Parse(mapNodeList[0].Attributes["height"].InnerText);
		
		Vector3 farPosition = new Vector3(mapWidth*0.5f, -50, -mapHeight*0.5f); // ocultos para dar lugar a los que vayan llegando
		
		// Only the first obstacles, defenses and units elements are read, and each one is
		// required.
		XmlNodeList xmlDocObstacles = xmldoc.GetElementsByTagName( "obstacles" )[0].ChildNodes;
		for (int i=0;i<xmlDocObstacles.Count;i++) {
			float radio = parseFloat(xmlDocObstacles[i].Attributes["radio"].InnerText);
			float x = parseFloat(xmlDocObstacles[i].Attributes["x"].InnerText);
			float y = -parseFloat(xmlDocObstacles[i].Attributes["y"].InnerText);
			float z = parseFloat(xmlDocObstacles[i].Attributes["z"].InnerText);
			// Obstacles are placed directly, with the file's z as height and its negated y as
			// depth. Defenses and units instead pass (x, -y, z) to addKey in file order.
			GameObject obstacle = (GameObject)Instantiate(obstaclePrefab, new Vector3(x,z,y), Quaternion.identity);
			
			// Body takes the diameter on x and z. A radio of 3 gives 6.
			obstacle.transform.FindChild("Body").transform.localScale = new Vector3(radio*2,1,radio*2);
			
			int n=2;
			Vector3 s = obstacle.transform.FindChild("ObstacleMesh"+n).transform.localScale; float scale = s.x;
			// The mesh keeps its prefab proportion: its original x scale multiplied by the
			// diameter, applied uniformly, and then it gets a random spin about the vertical axis.
			obstacle.transform.FindChild("ObstacleMesh"+n).transform.localScale = new Vector3(scale*radio*2,scale*radio*2,scale*radio*2);
			obstacle.transform.FindChild("ObstacleMesh"+n).transform.RotateAround(obstacle.transform.FindChild("ObstacleMesh"+n).transform.position, Vector3.up, UnityEngine.Random.value*360);
			
			
			if (xmlDocObstacles[i].Attributes["id"] != null) {
				obstacle.name = "Obstacle "+xmlDocObstacles[i].Attributes["id"].InnerText;
			}
			obstacles.Add(obstacle);
			
			Debug.Log("Creating obstacle at "+x+","+(-z));
		}
		
		XmlNodeList xmlDocDefenses = xmldoc.GetElementsByTagName( "defenses" )[0].ChildNodes;
		for (int i=0;i<xmlDocDefenses.Count;i++) {
			float radio = parseFloat(xmlDocDefenses[i].Attributes["radio"].InnerText);
			
			GameObject defense = (GameObject)Instantiate(defensePrefab, farPosition, Quaternion.identity); // Starts inactive 
			defense.transform.FindChild("Body").transform.localScale = new Vector3(radio*2,1,radio*2);
			
			string meshname="DefenseMesh";
			if (xmlDocDefenses[i].Attributes["id"] != null) {
				defense.name = "Defense "+xmlDocDefenses[i].Attributes["id"].InnerText;
				// Id "0" selects "DefenseMeshBase". Other ids use the type modulo 20, so type 23
				// selects "DefenseMesh3". With no id, or an id but no type, the name stays
				// "DefenseMesh".
				if (xmlDocDefenses[i].Attributes["id"].InnerText=="0") {
					meshname+="Base";
				}else {
					int type=0;
					if (xmlDocDefenses[i].Attributes["type"] != null) {
						type=int.Parse(xmlDocDefenses[i].Attributes["type"].InnerText);
						meshname+=(type%20);
					}
				}
			}
			
			// Only the chosen mesh has its renderer switched on here.
			defense.transform.FindChild(meshname).transform.renderer.enabled=true;
			Vector3 s = defense.transform.FindChild(meshname).transform.localScale;
			float scale = s.x;
			defense.transform.FindChild(meshname).transform.localScale = new Vector3(scale*radio*2,scale*radio*2,scale*radio*2);
			
			Debug.Log("Creating defense");
			
			// The range attribute is required for defenses. The Range child is scaled to the
			// range's diameter.
			float range = parseFloat(xmlDocDefenses[i].Attributes["range"].InnerText);
			defense.transform.FindChild("Range").transform.localScale = new Vector3(range*2, range*2, range*2);
			
			if (xmlDocDefenses[i].Attributes["x"]==null) {
				XmlNodeList positions = xmlDocDefenses[i].ChildNodes;
			
				for (int j=0;j<positions.Count;j++) {
					float instant = parseFloat(positions[j].Attributes["instant"].InnerText);
					float x = parseFloat(positions[j].Attributes["x"].InnerText);
					float y = -parseFloat(positions[j].Attributes["y"].InnerText);
					float z = parseFloat(positions[j].Attributes["z"].InnerText);
					
					if (positions[j].Attributes["action"]!=null) {
						// Only keyframes with action "1" and an arg are kept with their action.
						// Any other action value drops the whole keyframe, position included.
						if (positions[j].Attributes["action"].InnerText=="1" && positions[j].Attributes["arg"]!=null) {
							defense.GetComponent<RecordableObject>().addKey(instant, new Vector3(x,y,z), int.Parse(positions[j].Attributes["action"].InnerText), int.Parse(positions[j].Attributes["arg"].InnerText));
						}
					}else {
						defense.GetComponent<RecordableObject>().addKey(instant, new Vector3(x,y,z));
					}
				}
			}else {
				float x = parseFloat(xmlDocDefenses[i].Attributes["x"].InnerText);
				float y = -parseFloat(xmlDocDefenses[i].Attributes["y"].InnerText);
				float z = parseFloat(xmlDocDefenses[i].Attributes["z"].InnerText);
				// A defense with fixed coordinates gets two identical keys, at 0 and at
				// float.MaxValue, so it holds that position for the whole replay.
				defense.GetComponent<RecordableObject>().addKey(0f, new Vector3(x,y,z));
				defense.GetComponent<RecordableObject>().addKey(float.MaxValue, new Vector3(x,y,z));
			}
			
			defenses.Add(defense);
		}
		
		XmlNodeList xmlDocUnits = xmldoc.GetElementsByTagName( "units" )[0].ChildNodes;
		
		for (int i=0;i<xmlDocUnits.Count;i++) {
			float radio = parseFloat(xmlDocUnits[i].Attributes["radio"].InnerText);
			// A radio of 0, which includes an unparsable value, falls back to 5.
			if (radio==0) {
				radio=5;
			}
			
			GameObject unit = (GameObject)Instantiate(unitPrefab, farPosition, Quaternion.identity); // Starts inactive 
			unit.transform.FindChild("Body").transform.localScale = new Vector3(radio*2,1,radio*2);
			Vector3 s = unit.transform.FindChild("AlienMesh1").transform.localScale;
			float scale = s.x;
			unit.transform.FindChild("AlienMesh1").transform.localScale = new Vector3(scale*radio*2, scale*radio*2, scale*radio*2);
			Debug.Log("Creating unit");
			
			if (xmlDocUnits[i].Attributes["id"] != null) {
				unit.name = "Unit "+xmlDocUnits[i].Attributes["id"].InnerText;
			}
			
			// Range is optional for units. Without it, the Range child keeps its prefab scale.
			if (xmlDocUnits[i].Attributes["range"]!=null) {
				float range = parseFloat(xmlDocUnits[i].Attributes["range"].InnerText);
				
				Vector3 gScale = GetGlobalScale(unit);
				
				unit.transform.FindChild("Range").transform.localScale = new Vector3(range*2, range*2, range*2);
			}else {
				Debug.Log("Unit without range");
			}
			
			XmlNodeList positions = xmlDocUnits[i].ChildNodes;
			
			for (int j=0;j<positions.Count;j++) {
				float instant = parseFloat(positions[j].Attributes["instant"].InnerText);
				float x = parseFloat(positions[j].Attributes["x"].InnerText);
				float y = -parseFloat(positions[j].Attributes["y"].InnerText);
				float z = parseFloat(positions[j].Attributes["z"].InnerText);
				
				if (positions[j].Attributes["action"]!=null) {
					if (positions[j].Attributes["action"].InnerText=="1" && positions[j].Attributes["arg"]!=null) {
						unit.GetComponent<RecordableObject>().addKey(instant, new Vector3(x,y,z), int.Parse(positions[j].Attributes["action"].InnerText), int.Parse(positions[j].Attributes["arg"].InnerText));
					}
				}else {
					unit.GetComponent<RecordableObject>().addKey(instant, new Vector3(x,y,z));
				}
			}
			
			units.Add(unit);
		}
	}
	
	/// <summary>
	/// Shared with Done_Mover, which reads it every frame to freeze movers.
	/// </summary>
	public static bool pause;
	/// <summary>
	/// Given as fractions of the screen. The default is the bottom-right tenth.
	/// </summary>
	public Rect buttonsPanel = new Rect(0.9f, 0.9f, 0.1f, 0.1f);
	void OnGUI () {
		int rows=4, columns=1;
		
		float margin=3;
	
		Rect aRect = new Rect( Screen.width*buttonsPanel.position.x-margin,
							Screen.height*buttonsPanel.position.y-margin,
							Screen.width*buttonsPanel.width + margin,
							Screen.height*buttonsPanel.height + margin);
		GUI.Box (aRect,string.Empty);
	
		// The four buttons split the panel's inner height. On a 1000 by 800 screen the panel is
		// 103 by 83, so each button is 97 by 19.25.
		float hei= (aRect.height-2*margin)/rows;
		float wid= (aRect.width-2*margin)/columns;
		int i=0, j=0;
		
		// Pause button
		string value="Pause";
		if (pause) {
			value="Resume";
		}
		if (GUI.Button(new Rect( aRect.x+j*wid+margin,
							aRect.y+i*hei+margin, wid, hei), value)) {
			pause=!pause;
		}
		
		// TimeFactor button
		i=1;
		j=0;
		if (GUI.Button(new Rect( aRect.x+j*wid+margin,
							aRect.y+i*hei+margin, wid, hei), ((int)(timeFactor*10)*0.1f)+"x")) {
			timeFactor *= 1.5f;
			if (timeFactor >10f) {
				timeFactor=1f;
			}
		}
		
		// Reset button
		i=2;
		j=0;
		if (GUI.Button(new Rect( aRect.x+j*wid+margin,
							aRect.y+i*hei+margin, wid, hei), "Reset")) {
			elapsed = 0f;
			for (int x=0;x<defenses.Count;x++) {
				((GameObject)defenses[x]).GetComponent<RecordableObject>().reset();
			}
			for (int x=0;x<units.Count;x++) {
				((GameObject)units[x]).GetComponent<RecordableObject>().reset();
			}
		}
		
		// Reload button
		i=3;
		j=0;
		if (GUI.Button(new Rect( aRect.x+j*wid+margin,
							aRect.y+i*hei+margin, wid, hei), "Reload")) {
            deleteAll();
			Start();
        }
		
	}
}
