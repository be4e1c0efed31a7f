// Stand-in for the Unity engine (not Unity itself): immediate-mode GUI, one pass a frame; what it draws is recorded, not drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIStyle
    {
        public string name = "";
        public float fixedWidth;
        public float fixedHeight;

        public static implicit operator GUIStyle(string name) { return new GUIStyle { name = name }; }
    }

    public class GUIContent
    {
        public string text;

        public GUIContent(string text)
        {
            this.text = text;
        }
    }

    // one thing the GUI drew in a frame: its kind, its text or texture name, its rectangle on the screen
    public class Drawn
    {
        public string kind;
        public string text;
        public Rect rect;

        public override string ToString() { return kind + " \"" + text + "\" " + rect; }
    }

    public static class GUI
    {
        internal static readonly List<Drawn> drawn = new List<Drawn>();
        // where the finger went down or came up in this frame, in GUI coordinates (origin top left), and the control it went down on
        private static Vector2? press;
        private static Vector2? click;
        private static Rect? hot;
        private static Vector2 offset;
        private static Rect? clip;

        public static Color color = Color.white;

        public static void DrawTexture(Rect position, Texture image)
        {
            Record("texture", Name(image), position);
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Record("label", text, position);
        }

        public static bool Button(Rect position, Texture image, GUIStyle style)
        {
            return Record("button", Name(image), position) && Clicked(position);
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            return Record("button", text, position) && Clicked(position);
        }

        public static int SelectionGrid(Rect position, int selected, GUIContent[] contents, int xCount, GUIStyle style)
        {
            int rows = (contents.Length + xCount - 1) / xCount;
            float width = position.width / xCount, height = position.height / rows;
            for (int i = 0; i < contents.Length; i++)
            {
                Rect cell = new Rect(position.x + i % xCount * width, position.y + i / xCount * height, width, height);
                if (Record(i == selected ? "cell*" : "cell", contents[i].text, cell) && Clicked(cell))
                {
                    selected = i;
                }
            }
            return selected;
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            scrollPosition.x = Mathf.Clamp(scrollPosition.x, 0f, Mathf.Max(0f, viewRect.width - position.width));
            scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0f, Mathf.Max(0f, viewRect.height - position.height));
            clip = position;
            offset = new Vector2(position.x - scrollPosition.x, position.y - scrollPosition.y);
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            clip = null;
            offset = Vector2.zero;
        }

        private static string Name(Texture image)
        {
            return image ? image.name : "";
        }

        // the control's rectangle on the screen, moved by the scroll view it stands in
        private static Rect OnScreen(Rect position)
        {
            return new Rect(position.x + offset.x, position.y + offset.y, position.width, position.height);
        }

        // records what is drawn, in screen coordinates; false when a scroll view clips it all
        private static bool Record(string kind, string text, Rect position)
        {
            Rect onScreen = OnScreen(position);
            if (clip.HasValue && !clip.Value.Overlaps(onScreen))
            {
                return false;
            }
            drawn.Add(new Drawn { kind = kind, text = text, rect = onScreen });
            return true;
        }

        // as Unity: the control that the finger went down on takes the click when it comes up inside it, and uses it
        private static bool Clicked(Rect position)
        {
            Rect onScreen = OnScreen(position);
            if (clip.HasValue && (press.HasValue && !clip.Value.Contains(press.Value) || click.HasValue && !clip.Value.Contains(click.Value)))
            {
                return false;
            }
            if (press.HasValue && onScreen.Contains(press.Value))
            {
                press = null;
                hot = onScreen;
            }
            bool clicked = click.HasValue && hot.Equals(onScreen) && onScreen.Contains(click.Value);
            if (clicked)
            {
                click = null;
            }
            return clicked;
        }

        internal static void BeginFrame(Vector2? pressPosition, Vector2? clickPosition)
        {
            drawn.Clear();
            press = pressPosition;
            click = clickPosition;
            if (pressPosition.HasValue)
            {
                hot = null;
            }
            color = Color.white;
        }
    }
}
