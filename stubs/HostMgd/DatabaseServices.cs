// Stand-in for the CAD host's API: an in-memory drawing, its transactions and its entities.
// Transactions nest and hand out the objects themselves; a change is kept whether or not its
// transaction commits. With no renderer, a polyline's bulges and widths, a mesh's closure and a
// hatch's pattern are taken but change nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Teigha.Colors;
using Teigha.Geometry;

namespace Teigha.DatabaseServices
{
    public enum OpenMode
    {
        ForRead,
        ForWrite
    }

    public enum HatchPatternType
    {
        PreDefined
    }

    public enum HatchLoopTypes
    {
        Default
    }

    public enum ViewTableRecordRenderMode
    {
        Optimized2D,
        GouraudShaded
    }

    /// <summary>
    /// Names the object it stands for; the null id names none.
    /// </summary>
    public readonly record struct ObjectId
    {
        internal ObjectId(DBObject target)
        {
            Target = target;
        }

        internal DBObject Target { get; }

        public static readonly ObjectId Null;
    }

    public sealed class ObjectIdCollection
    {
        internal readonly List<ObjectId> Ids = new List<ObjectId>();

        public void Add(ObjectId id)
        {
            Ids.Add(id);
        }
    }

    public class DBObject
    {
        internal Database Database;

        public ObjectId ObjectId { get; private set; }

        internal ObjectId AddTo(Database database)
        {
            Database = database;
            return ObjectId = new ObjectId(this);
        }
    }

    public sealed class Database
    {
        internal readonly BlockTableRecord ModelSpace = new BlockTableRecord();
        /// <summary>
        /// The model-space entities added or opened for write since the screen last showed them.
        /// </summary>
        internal readonly HashSet<Entity> Changed = new HashSet<Entity>();
        internal readonly DBDictionary VisualStyles = new DBDictionary();

        internal Database()
        {
            TransactionManager = new TransactionManager();
            BlockTable blocks = new BlockTable();
            blocks.Records[BlockTableRecord.ModelSpace] = ModelSpace.AddTo(this);
            BlockTableId = blocks.AddTo(this);
            foreach (string name in new[] { "2dWireframe", "Conceptual", "Realistic" })
                VisualStyles.Entries[name] = new DBObject().AddTo(this);
            VisualStyleDictionaryId = VisualStyles.AddTo(this);
        }

        public TransactionManager TransactionManager { get; }
        public ObjectId BlockTableId { get; }
        public ObjectId VisualStyleDictionaryId { get; }
        public Point3d Extmin { get; private set; }
        public Point3d Extmax { get; private set; }

        public void UpdateExt(bool bestFit)
        {
            // With no entities this throws, since Extents3d.Of has no points to box; the host's
            // UpdateExt does not throw on an empty drawing.
            Extents3d box = Extents3d.Of(ModelSpace.Entities.SelectMany(e => e.Points));
            Extmin = box.MinPoint;
            Extmax = box.MaxPoint;
        }
    }

    public sealed class TransactionManager
    {
        internal TransactionManager()
        {
        }

        public Transaction StartTransaction()
        {
            return new Transaction();
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
        }
    }

    public sealed class Transaction : IDisposable
    {
        internal Transaction()
        {
        }

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return GetObject(id, mode, false);
        }

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            if (mode == OpenMode.ForWrite && id.Target is Entity entity)
                entity.Database.Changed.Add(entity);
            return id.Target;
        }

        /// <summary>
        /// Does nothing here; the host ties the new object to this transaction so that it is closed
        /// with it.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
        }

        public void Commit()
        {
        }

        /// <summary>
        /// Rolls nothing back; in the host, disposing a transaction that was not committed aborts
        /// its changes.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class BlockTable : DBObject
    {
        internal readonly Dictionary<string, ObjectId> Records = new Dictionary<string, ObjectId>();

        public ObjectId this[string name] => Records[name];
    }

    /// <summary>
    /// Holds its entities in drawing order, the last on top.
    /// </summary>
    public sealed class BlockTableRecord : DBObject, IEnumerable<ObjectId>
    {
        public static readonly string ModelSpace = "*Model_Space";

        internal readonly List<Entity> Entities = new List<Entity>();

        public ObjectId AppendEntity(Entity entity)
        {
            Entities.Add(entity);
            Database.Changed.Add(entity);
            return entity.AddTo(Database);
        }

        public IEnumerator<ObjectId> GetEnumerator()
        {
            return Entities.Select(e => e.ObjectId).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class DBDictionary : DBObject
    {
        internal readonly Dictionary<string, ObjectId> Entries = new Dictionary<string, ObjectId>();

        public ObjectId GetAt(string name)
        {
            return Entries[name];
        }
    }

    public sealed class ViewTableRecord
    {
        internal ViewTableRecord()
        {
        }

        public ObjectId VisualStyleId { get; set; }
        public ViewTableRecordRenderMode RenderMode { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Vector3d ViewDirection { get; set; }
        public Point3d Target { get; set; }
        public double ViewTwist { get; set; }
        public Point2d CenterPoint { get; set; }

        internal ViewTableRecord Copy()
        {
            return (ViewTableRecord)MemberwiseClone();
        }
    }

    /// <summary>
    /// Its extents are the box of its own points.
    /// </summary>
    public abstract class Entity : DBObject
    {
        public Color Color { get; set; } = Color.ByLayer;

        public short ColorIndex
        {
            set
            {
                Color = Color.FromColorIndex(ColorMethod.ByAci, value);
            }
        }

        /// <summary>
        /// Only the colour is set here, and always to ByLayer; the host takes colour, layer,
        /// linetype and the rest from the drawing's current settings.
        /// </summary>
        public void SetDatabaseDefaults()
        {
            Color = Color.ByLayer;
        }

        public Extents3d GeometricExtents => Extents3d.Of(Points);

        internal abstract IEnumerable<Point3d> Points { get; }
    }

    public sealed class PolygonMeshVertex : DBObject
    {
        public PolygonMeshVertex(Point3d position)
        {
            Position = position;
        }

        internal Point3d Position { get; }
    }

    /// <summary>
    /// An MSize × NSize grid of vertices, row by row; it enumerates its vertices' ids.
    /// </summary>
    public sealed class PolygonMesh : Entity, IEnumerable<ObjectId>
    {
        readonly List<PolygonMeshVertex> vertices = new List<PolygonMeshVertex>();

        public short MSize { get; set; }
        public short NSize { get; set; }

        public void MakeNClosed()
        {
        }

        public ObjectId AppendVertex(PolygonMeshVertex vertex)
        {
            vertices.Add(vertex);
            return vertex.AddTo(Database);
        }

        internal override IEnumerable<Point3d> Points => vertices.Select(v => v.Position);

        public IEnumerator<ObjectId> GetEnumerator()
        {
            return vertices.Select(v => v.ObjectId).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class Polyline : Entity
    {
        readonly List<Point2d> vertices = new List<Point2d>();

        public Polyline()
        {
        }

        public Polyline(int vertices)
        {
        }

        public bool Closed { get; set; }

        public void AddVertexAt(int index, Point2d point, double bulge, double startWidth, double endWidth)
        {
            vertices.Insert(index, point);
        }

        internal override IEnumerable<Point3d> Points => vertices.Select(p => new Point3d(p.X, p.Y, 0));
    }

    /// <summary>
    /// Fills the area that its loops of boundary entities enclose, once evaluated.
    /// </summary>
    public sealed class Hatch : Entity
    {
        readonly List<ObjectId> loops = new List<ObjectId>();
        List<Point3d> fill = new List<Point3d>();

        public void SetHatchPattern(HatchPatternType type, string name)
        {
        }

        public void AppendLoop(HatchLoopTypes type, ObjectIdCollection boundary)
        {
            loops.AddRange(boundary.Ids);
        }

        public void EvaluateHatch(bool underEstimateNumLines)
        {
            fill = loops.SelectMany(id => ((Entity)id.Target).Points).ToList();
        }

        internal override IEnumerable<Point3d> Points => fill;
    }

    /// <summary>
    /// A line of text; each character is taken as wide as the text is high.
    /// </summary>
    public sealed class DBText : Entity
    {
        public string TextString { get; set; } = "";
        public double Height { get; set; }
        public Point3d Position { get; set; }

        internal override IEnumerable<Point3d> Points => new[] { Position,
            new Point3d(Position.X + Height * TextString.Length, Position.Y + Height, Position.Z) };
    }
}
