// Stand-in for the CAD host's API: the active document, and its editor on a text reader and writer
// in place of the screen and the pointing device.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using HostMgd.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace HostMgd.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }

    public sealed class DocumentCollection
    {
        public Document MdiActiveDocument { get; set; }
    }

    /// <summary>
    /// A new empty drawing whose editor reads the user's answers from input and writes to output.
    /// </summary>
    public sealed class Document
    {
        public Document(TextReader input, TextWriter output)
        {
            Database = new Database();
            Editor = new Editor(Database, input, output);
        }

        public Database Database { get; }
        public Editor Editor { get; }
    }
}

namespace HostMgd.EditorInput
{
    public enum PromptStatus
    {
        OK,
        Cancel
    }

    public sealed class PromptEntityOptions
    {
        readonly List<(Type type, bool exactMatch)> allowed = new List<(Type, bool)>();

        public PromptEntityOptions(string message)
        {
            Message = message;
        }

        internal string Message { get; }
        internal string RejectMessage { get; private set; }

        public void SetRejectMessage(string message)
        {
            RejectMessage = message;
        }

        public void AddAllowedClass(Type type, bool exactMatch)
        {
            allowed.Add((type, exactMatch));
        }

        internal bool Allows(Entity entity)
        {
            return allowed.Count == 0 || allowed.Any(a => a.exactMatch ? entity.GetType() == a.type : a.type.IsInstanceOfType(entity));
        }
    }

    public sealed class PromptEntityResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId id)
        {
            Status = status;
            ObjectId = id;
        }

        public PromptStatus Status { get; }
        public ObjectId ObjectId { get; }
    }

    public sealed class Editor
    {
        readonly Database db;
        readonly TextReader input;
        readonly TextWriter output;
        /// <summary>
        /// Looks down Z at the origin, with no twist, on a 16:9 screen.
        /// </summary>
        ViewTableRecord view;

        internal Editor(Database db, TextReader input, TextWriter output)
        {
            this.db = db;
            this.input = input;
            this.output = output;
            view = new ViewTableRecord
            {
                VisualStyleId = db.VisualStyles.GetAt("2dWireframe"),
                Width = 16,
                Height = 9,
                ViewDirection = new Vector3d(0, 0, 1),
                Target = Point3d.Origin
            };
        }

        /// <summary>
        /// Reads a point x,y a line at a time and picks the topmost entity whose extents hold it;
        /// a blank line or the end of the input cancels.
        /// </summary>
        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            while (true)
            {
                UpdateScreen();
                output.WriteLine(options.Message + ":");
                string line = input.ReadLine();
                if (string.IsNullOrWhiteSpace(line))
                    return new PromptEntityResult(PromptStatus.Cancel, ObjectId.Null);
                string[] xy = line.Split(',');
                if (xy.Length != 2 || !double.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x)
                                   || !double.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double y))
                {
                    output.WriteLine("Invalid point.");
                    continue;
                }
                Entity picked = db.ModelSpace.Entities.LastOrDefault(e => e.Points.Any() && e.GeometricExtents.Holds(x, y));
                if (picked == null)
                    continue;
                if (options.Allows(picked))
                    return new PromptEntityResult(PromptStatus.OK, picked.ObjectId);
                output.WriteLine(options.RejectMessage);
            }
        }

        public ViewTableRecord GetCurrentView()
        {
            return view.Copy();
        }

        public void SetCurrentView(ViewTableRecord view)
        {
            this.view = view.Copy();
            string style = db.VisualStyles.Entries.First(s => s.Value == view.VisualStyleId).Key;
            output.WriteLine(FormattableString.Invariant($"View: {style}, {view.RenderMode}, centre {view.CenterPoint}, width {view.Width:0.##}, height {view.Height:0.##}"));
        }

        /// <summary>
        /// In place of a redraw: a line for each model-space entity added or changed since the last
        /// time, with its type, its colour, and a text's string or else the centre of its extents.
        /// </summary>
        public void UpdateScreen()
        {
            foreach (Entity e in db.ModelSpace.Entities.Where(db.Changed.Contains))
                output.WriteLine($"{e.GetType().Name} {e.Color} {(e is DBText text ? $"\"{text.TextString}\"" : e.GeometricExtents.Center.ToString())}");
            db.Changed.Clear();
        }
    }
}
