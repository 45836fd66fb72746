using System;
using HostMgd.ApplicationServices;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace HostMgdReversi
{
    /// <summary>
    /// A Piece stands for one square. It always has a cell hatch and gets a disk mesh only after
    /// DrawPiece.
    /// </summary>
    internal class Piece
    {
        Database db;

        ObjectId pieceId = ObjectId.Null;
        public Piece(int x, int y)
        {
            this.db = Application.DocumentManager.MdiActiveDocument.Database;
            this.x = x;
            this.y = y;
        }
        public int x = -1;
        public int y = -1;

        ePlayer player = ePlayer.Empty;

        /// <summary>
        /// "Busy" means a disk mesh has been drawn here. It does not check player.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return pieceId != ObjectId.Null;
            }
        }

        public ePlayer Player
        {
            get
            {
                return player;
            }
            set
            {
                // An unchanged value returns early, so no transaction is opened. Empty is
                // rejected, so a square can never be cleared through this setter.
                if (value == player)
                    return;
                if (value == ePlayer.Empty)
                    throw new ArgumentException("Player property can not be set to Empty");
                player = value;
                if (ObjectId.Null != pieceId)
                {
                    // Start a transaction
                    using (Transaction acTrans = db.TransactionManager.StartTransaction())
                    {
                        // Open the polymesh for write
                        PolygonMesh acEntity = acTrans.GetObject(pieceId, OpenMode.ForWrite) as PolygonMesh;
                        // Only the mesh is recoloured; no new entity is created. If no disk is
                        // drawn yet, only the stored owner changes.
                        acEntity.Color = (player == ePlayer.Human) ? Constants.HumanColor : Constants.PcColor;
                        acTrans.Commit();
                    }
                }
            }
        }

        public override string ToString()
        {
            return String.Format("X: {0}, Y: {1}, Player: {2}", x, y, player);
        }

        public void DrawPiece()
        {
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead, false) as BlockTable;
                BlockTableRecord blk = trans.GetObject(bt[BlockTableRecord.ModelSpace],
                                                        OpenMode.ForWrite, false) as BlockTableRecord;
                DrawPiece(blk, trans);
                trans.Commit();
            }
        }

        /// <summary>
        /// Calling this twice on one Piece appends a second mesh and leaves pieceId pointing only
        /// at the newer one.
        /// </summary>
        public void DrawPiece(BlockTableRecord btr, Transaction tr)
        {
            double phi, tetta, X, Y, Z;

            PolygonMesh mesh1 = new PolygonMesh();

            // Set size (must be 3 or greater)
            mesh1.NSize = 20;
            // The mesh must be 20×20 so it matches the j loop of 20. MakeNClosed wraps the j
            // direction around the disk.
            mesh1.MSize = 20;

            // Close the mesh in n-direction
            mesh1.MakeNClosed();

            // Assign default properties
            mesh1.SetDatabaseDefaults();

            // Add the new object to block table record and the transaction
            pieceId = btr.AppendEntity(mesh1);
            tr.AddNewlyCreatedDBObject(mesh1, true);

            // Loop through the column vertices
            for (int i = 0; i < 20; i++)
            {
                // Loop through the row vertices
                for (int j = 0; j < 20; j++)
                {
                    // phi steps by pi/19 from 0 to pi, one value for each of the 20 rows of MSize.
                    phi = 0.16534698176788384013762960209531 * i; // aproximately 9.47 degrees in radians
                    tetta = 0.3141592653589793238462643383279 * j; // aproximately 18 degrees in radians 
                    // The disk centre is the cell centre. For x = 3 that is 3*50+25 = 175.
                    X = x * Constants.gridstep + 25 + Constants.counter_radius * (Math.Cos(tetta) * Math.Sin(phi));
                    Y = y * Constants.gridstep + 25 + Constants.counter_radius * (Math.Sin(tetta) * Math.Sin(phi));
                    // The factor (0.5·sin(phi)+0.5) flattens the sphere into a lens. At phi = 0, Z
                    // = 11; at phi = pi/2, Z = 0; near phi = pi, Z is about -11 again.
                    Z = Constants.counter_radius * Math.Cos(phi) * (0.5 * Math.Sin(phi) + 0.5);
                    AddVertexToMesh(mesh1, new Point3d(X, Y, Z), tr);
                }
            }
        }

        public void DrawCell()
        {
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead, false) as BlockTable;
                BlockTableRecord blk = trans.GetObject(bt[BlockTableRecord.ModelSpace],
                                                        OpenMode.ForWrite, false) as BlockTableRecord;
                DrawCell(blk, trans);
                trans.Commit();
            }
        }

        public ObjectId DrawCell(BlockTableRecord ms, Transaction tr)
        {

            // Create a closed polyline with four vertices
            Polyline acPoly = new Polyline(4);

            // Add the new object to the block table record and the transaction
            Point2d p0 = new Point2d(x * Constants.gridstep, y * Constants.gridstep);
            Point2d p1 = new Point2d(x * Constants.gridstep, y * Constants.gridstep + Constants.gridstep);
            Point2d p2 = new Point2d(x * Constants.gridstep + Constants.gridstep, y * Constants.gridstep + Constants.gridstep);
            Point2d p3 = new Point2d(x * Constants.gridstep + Constants.gridstep, y * Constants.gridstep);
            acPoly.AddVertexAt(0, p0, 0, 0, 0);
            acPoly.AddVertexAt(1, p1, 0, 0, 0);
            acPoly.AddVertexAt(2, p2, 0, 0, 0);
            acPoly.AddVertexAt(3, p3, 0, 0, 0);
            acPoly.Closed = true;
            ObjectId polylineId = ms.AppendEntity(acPoly);
            tr.AddNewlyCreatedDBObject(acPoly, true);

            // Create and add the hatch object
            Hatch acHatch = new Hatch();
            // The hatch must be in the database before its pattern and loop are set. The polyline
            // boundary stays as a separate entity.
            ms.AppendEntity(acHatch);
            acHatch.SetDatabaseDefaults();
            tr.AddNewlyCreatedDBObject(acHatch, true);

            // Fill it solid and add the boundary loop
            acHatch.SetHatchPattern(HatchPatternType.PreDefined, "SOLID");
            acHatch.Color = Constants.CellColor;
            ObjectIdCollection polyIds = new ObjectIdCollection();
            polyIds.Add(polylineId);
            acHatch.AppendLoop(HatchLoopTypes.Default, polyIds);
            acHatch.EvaluateHatch(true);

            // The hatch id, not the polyline id, is the key used in Desk.GameDesc.
            return acHatch.ObjectId;
        }

        private void AddVertexToMesh(PolygonMesh polymech, Point3d pt3d, Transaction tr)
        {
            // PolygonMesh Vertex takes 3d Point as argument
            PolygonMeshVertex meshVert = new PolygonMeshVertex(pt3d);
            polymech.AppendVertex(meshVert);
            tr.AddNewlyCreatedDBObject(meshVert, true);
        }
    }
}
