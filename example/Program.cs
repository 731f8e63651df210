// The host's part: what the Unity editor does in play mode. It builds the scenes, runs frames, feeds input
// commands read from stdin (one a line) and prints what is on screen. See README for the commands.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Options are read in order, and each option takes the next argument as its value. Scenes.Start
/// then loads level 0, and each stdin line runs as one command until input ends or
/// Engine.QuitRequested is set. An unknown option prints the usage and returns 2; otherwise the
/// result is 0.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		for (int i = 0; i < args.Length; i++)
		{
			switch (args[i])
			{
				// args[++i] moves past the value, so the loop's own i++ lands on the next option.
				case "--data-path": Application.dataPath = Path.GetFullPath(args[++i]); break;
				case "--data-folder": Engine.DataFolder = Path.GetFullPath(args[++i]); break;
				case "--screen":
					// "--screen 800x600" splits on 'x' into width 800 and height 600.
					string[] wh = args[++i].Split('x');
					Engine.SetScreen(int.Parse(wh[0]), int.Parse(wh[1]));
					break;
				default: Console.Error.WriteLine("unknown option " + args[i] + " (--data-path DIR, --data-folder DIR, --screen WxH)"); return 2;
			}
		}
		Scenes.Start();
		string line;
		while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
		{
			string reply = Run(line);
			// Commands that print nothing return an empty string, so nothing is written for them.
			if (reply.Length > 0) Console.Write(reply);
		}
		return 0;
	}

	/// <summary>Runs one input command and returns what it prints.</summary>
	public static string Run(string line)
	{
		// Tokens split on spaces and tabs, with empty entries dropped, so "run   5" gives two
		// tokens. Blank lines and lines starting with # are skipped.
		string[] p = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		if (p.Length == 0 || p[0].StartsWith("#")) return "";
		// Numbers are parsed with the invariant culture, so "0.5" reads the same in every locale.
		// Frame counts are parsed as floats and truncated, so "run 2.9" runs 2 frames.
		Func<int, float> f = i => float.Parse(p[i], CultureInfo.InvariantCulture);
		switch (p[0])
		{
			case "run": Engine.RunFrames(p.Length > 1 ? (int)f(1) : 1); return "";
			case "click": Engine.Click(f(1), f(2)); Engine.RunFrames(3); return "";
			case "drag":
				// The frame count defaults to 10, and three more frames run after the drag, so
				// "drag 0 0 100 0" runs 13 frames in all.
				int frames = p.Length > 5 ? (int)f(5) : 10;
				Engine.Drag(f(1), f(2), f(3), f(4), frames);
				Engine.RunFrames(frames + 3);
				return "";
			case "touch":
				if (p[1] == "begin") Engine.TouchBegin(f(2), f(3));
				else if (p[1] == "move") Engine.TouchMove(f(2), f(3));
				else Engine.TouchEnd(f(2), f(3));
				Engine.RunFrame();
				return "";
			case "screen": return Screen();
			case "tree": return Tree(p.Length > 1 ? p[1] : null);
			case "quit": Application.Quit(); return "";
			default: return "unknown command: " + p[0] + " (run N, click X Y, drag X0 Y0 X1 Y1 [N], touch begin|move|end X Y, screen, tree [NAME], quit)\n";
		}
	}

	/// <summary>This frame's GUI items: kind, rect, text and texture.</summary>
	public static string Screen()
	{
		var sb = new StringBuilder();
		sb.AppendLine("--- screen " + UnityEngine.Screen.width + "x" + UnityEngine.Screen.height + ", frame " + Time.frameCount);
		// Only visible items are listed, and each takes one line. The rect is rounded to whole
		// pixels, and newlines in the text are written as \n.
		foreach (GuiItem item in Engine.GuiItems.Where(i => i.Visible))
		{
			Rect r = item.Screen;
			sb.AppendFormat(CultureInfo.InvariantCulture, "{0,-10} {1,6:0} {2,6:0} {3,6:0} {4,6:0}", item.Kind, r.x, r.y, r.width, r.height);
			if (!string.IsNullOrEmpty(item.Text)) sb.Append("  \"" + item.Text.Replace("\n", "\\n") + "\"");
			if (!string.IsNullOrEmpty(item.Texture)) sb.Append("  [" + item.Texture + "]");
			sb.AppendLine();
		}
		return sb.ToString();
	}

	/// <summary>Active objects with their position and components; below NAME only when one is given.</summary>
	public static string Tree(string root)
	{
		var sb = new StringBuilder();
		// Without a name, every transform that has no parent is a root. With a name, the object
		// GameObject.Find returns is the root, and nothing is printed when it finds none.
		var roots = root == null
			? UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).ToArray()
			: new[] { GameObject.Find(root)?.transform }.Where(t => t != null).ToArray();
		foreach (Transform t in roots) Append(sb, t, 0);
		return sb.ToString();
	}

	private static void Append(StringBuilder sb, Transform t, int depth)
	{
		// An inactive object is skipped along with its whole subtree. Positions are world
		// positions with up to two decimals, indented two spaces per depth, and Transform is left
		// out of the component list.
		if (!t.gameObject.activeInHierarchy) return;
		Vector3 p = t.position;
		string comps = string.Join(", ", t.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name));
		sb.AppendFormat(CultureInfo.InvariantCulture, "{0}{1} ({2:0.##}, {3:0.##}, {4:0.##}){5}\n", new string(' ', depth * 2), t.name, p.x, p.y, p.z,
			comps.Length > 0 ? " : " + comps : "");
		foreach (Transform c in t) Append(sb, c, depth + 1);
	}
}
