// Stand-in for the Unity engine: immediate mode GUI. Nothing is drawn: each OnGUI pass records the text of
// every Label and Button in GUILayout.Drawn, and a Button answers true in the pass after GUILayout.Click(text).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FontStyle
	{
		Normal,
		Bold,
		Italic,
		BoldAndItalic
	}

	public class GUIStyleState
	{
		public Color textColor;
	}

	public class GUIStyle
	{
		public FontStyle fontStyle;
		public int fontSize;
		public GUIStyleState normal = new GUIStyleState();
	}

	public class GUISkin
	{
		public GUIStyle box = new GUIStyle();
	}

	public class GUIContent
	{
		public string text;
		public Texture2D image;

		public GUIContent(string a_Text, Texture2D a_Image)
		{
			text = a_Text;
			image = a_Image;
		}
	}

	public sealed class GUILayoutOption
	{
	}

	public static class GUI
	{
		public static GUISkin skin = new GUISkin();
	}

	public static class GUILayout
	{
		static List<string> s_Drawn = new List<string>();
		static List<string> s_Drawing = new List<string>();
		static readonly List<string> s_Clicks = new List<string>();
		static readonly List<string> s_ClicksThisPass = new List<string>();

		/// Host side: the texts of the Labels and Buttons of the last OnGUI pass, in order.
		public static IList<string> Drawn
		{
			get { return s_Drawn.AsReadOnly(); }
		}

		/// Host side: the Button with this text answers true in the next OnGUI pass.
		public static void Click(string a_Text)
		{
			s_Clicks.Add(a_Text);
		}

		internal static void BeginFrame()
		{
			s_Drawing = new List<string>();
			s_ClicksThisPass.Clear();
			s_ClicksThisPass.AddRange(s_Clicks);
			s_Clicks.Clear();
		}

		internal static void EndFrame()
		{
			s_Drawn = s_Drawing;
		}

		internal static void Clear()
		{
			s_Drawn = new List<string>();
			s_Clicks.Clear();
		}

		public static void Label(string a_Text, GUIStyle a_Style)
		{
			s_Drawing.Add(a_Text);
		}

		public static void Label(GUIContent a_Content, GUIStyle a_Style)
		{
			s_Drawing.Add(a_Content.text);
		}

		public static bool Button(string a_Text, params GUILayoutOption[] a_Options)
		{
			s_Drawing.Add(a_Text);
			return s_ClicksThisPass.Remove(a_Text);
		}

		public static void BeginHorizontal(params GUILayoutOption[] a_Options)
		{
		}

		public static void BeginHorizontal(GUIStyle a_Style, params GUILayoutOption[] a_Options)
		{
		}

		public static void EndHorizontal()
		{
		}

		public static void BeginVertical(params GUILayoutOption[] a_Options)
		{
		}

		public static void EndVertical()
		{
		}

		public static Vector2 BeginScrollView(Vector2 a_Position)
		{
			return a_Position;
		}

		public static Vector2 BeginScrollView(Vector2 a_Position, GUIStyle a_Style, params GUILayoutOption[] a_Options)
		{
			return a_Position;
		}

		public static void EndScrollView()
		{
		}

		public static void FlexibleSpace()
		{
		}

		public static GUILayoutOption Width(float a_Width)
		{
			return new GUILayoutOption();
		}

		public static GUILayoutOption Height(float a_Height)
		{
			return new GUILayoutOption();
		}
	}
}
