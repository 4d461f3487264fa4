using System;
using System.Data;
using System.Drawing;
using FlaUI.Core.AutomationElements.Infrastructure;
using Newtonsoft.Json;

namespace ProcessAgent
{
    /// <summary>
    /// Where a UI element is: the titled window it belongs to and its rectangle in that window.
    /// Computer-vision selectors also carry CVData, Base64 JSON with the picked label's rectangle.
    /// </summary>
    public class UISelector
    {
        public string Kind { get; set; } = "cv";
        public string WindowName { get; set; } = "";
        /// <summary>The element's rectangle in its window, "X,Y,Width,Height".</summary>
        public string Rect { get; set; } = "";
        [JsonIgnore]
        public Rectangle ElementRect => ClassSystem.ToRectangle(Rect);
        public ProcessData Process { get; set; } = new ProcessData();

        public class ProcessData
        {
            public string CVData { get; set; } = "";
        }

        internal static UISelector ForWindow(string windowName, Rectangle elementRect) => new UISelector
        {
            WindowName = windowName,
            Rect = $"{elementRect.X},{elementRect.Y},{elementRect.Width},{elementRect.Height}",
            Process = new ProcessData { CVData = ClassSystem.ToBase64(JsonConvert.SerializeObject(new { labelRect = $"{elementRect.X},{elementRect.Y},{elementRect.Width},{elementRect.Height}" })) },
        };

        public bool IsCV() => Kind == "cv";

        /// <summary>The selector as an error message shows it.</summary>
        public string GetStringBadBlock() => $"window \"{WindowName}\" at {ElementRect.X},{ElementRect.Y},{ElementRect.Width},{ElementRect.Height}";

        public UISelector Copy() => new UISelector { Kind = Kind, WindowName = WindowName, Rect = Rect, Process = new ProcessData { CVData = Process.CVData } };
    }

    /// <summary>The outcome of a block: a value, or an error message.</summary>
    public class PSResult
    {
        public bool IsError { get; set; }
        public string Message { get; set; } = "";
        [JsonIgnore]
        public object Value { get; set; }

        public static PSResult Error(string message) => new PSResult { IsError = true, Message = message };

        public static PSResult InternalError(string message) => Error("ERRORCONST_INTERNALBLOCKERROR: " + message);

        public static PSResult Success(DataTable table) => new PSResult { Value = table };

        public override string ToString() => IsError ? "ERROR: " + Message : $"{Value}";
    }

    /// <summary>One UI block of a robot: the element, how to read it, and its result.</summary>
    public class BaseUIBlock
    {
        public string ID { get; set; } = "";
        public string InternalName { get; set; } = "";
        public string InternalType { get; set; } = "";
        public int ProcessID { get; set; }
        /// <summary>Seconds to wait for the element.</summary>
        public int WaitTime { get; set; } = 5;
        public UISelector Selector { get; set; }
        /// <summary>The paging control, clicked CountClick times between pages.</summary>
        public UISelector Selector2 { get; set; }
        public int? CountClick { get; set; }
        public bool? AlternateMethod { get; set; }
        public bool? MoveCursor { get; set; }
        public string ReplaceModule { get; set; }
        public float? ReplaceScale { get; set; }
        public string ReplaceLanguages { get; set; }
        [JsonIgnore]
        public PSResult Result { get; set; }
    }

    /// <summary>A rectangle found on a screen image: a cell from the vision pass or an OCR text box (a label).</summary>
    public class CaptureCVRect
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool IsLabel { get; set; }
        public string Text { get; set; } = "";
        /// <summary>A field, so that its edges can be set in place.</summary>
        public Rectangle Rect;
    }

    /// <summary>
    /// The tools that capture an element and produce a block. Capture starts the picking; the
    /// block arrives in ResultBlock, or IsCanceled is set.
    /// </summary>
    public abstract class ClassBase : IDisposable
    {
        protected AutomationElement CurrentSelectedElement;
        protected ControlHighlightElement cHighlightElement = new ControlHighlightElement();
        public string BlockID { get; set; } = Guid.NewGuid().ToString("N");
        public string CurrentInternalName { get; set; } = "";
        public string CurrentInternalType { get; set; } = "";
        /// <summary>The block property the captured selector goes to: "Selector" or "Selector2".</summary>
        public string PropertyName { get; set; } = "Selector";
        public BaseUIBlock ResultBlock { get; private set; }
        public bool IsCanceled { get; private set; }

        public virtual void Capture()
        {
            ResultBlock = null;
            IsCanceled = false;
        }

        public virtual void Dispose() { }

        internal virtual void Processed(BaseUIBlock block) { }

        protected void OnToolsSuccess(BaseUIBlock block) => ResultBlock = block;

        protected void OnToolsCancel() => IsCanceled = true;

        /// <summary>Names the block after its tool where the caller gave no name or type.</summary>
        protected void IsPanelGenerateNameType(ref BaseUIBlock block)
        {
            if (string.IsNullOrEmpty(block.InternalName)) block.InternalName = GetType().Name.Replace("Class", "");
            if (string.IsNullOrEmpty(block.InternalType)) block.InternalType = "UI";
        }

        /// <summary>True when the command hands the block to a remote agent; this agent runs every block itself.</summary>
        protected bool ProcessedRemoteType(string command, BaseUIBlock block) => false;
    }
}
