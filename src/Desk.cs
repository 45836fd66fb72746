/*
 * Builds the 8×8 board in model space and keeps two indexes to its cells. Init must run first,
 * because db stays null until it reads the active document's database. DrawDesk works in one
 * transaction: it draws grid strips 50 units apart and creates a Piece with a hatched square for
 * every cell, indexed two ways. It then places the four starting disks and commits. The public
 * CreatePiece adds later disks, each through Piece's own transaction.
 */
using System.Collections.Generic;
using HostMgd.ApplicationServices;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace HostMgdReversi
{
    internal class Desk
    {

        Database db ;

        public void Init()
        {
            this.db = Application.DocumentManager.MdiActiveDocument.Database;
        }

        /// <summary>
        /// Maps a cell's hatch ObjectId to its Piece, so an entity found in the drawing can be
        /// turned back into a board square.
        /// </summary>
        public Dictionary<ObjectId, Piece> GameDesc = new Dictionary<ObjectId, Piece>();
        /// <summary>
        /// Indexed [col, row], matching Piece x and y; col 3, row 4 is the square from (150, 200)
        /// to (200, 250).
        /// </summary>
        public Piece[,] GameDesc_xy = new Piece[8, 8];

        /// <summary>
        /// Draws one horizontal grid line as a 2×2 mesh: a strip 400 units long at y = row·50,
        /// standing from z = −5 to z = 5. Row 8 lands at y = 400, the board's far edge.
        /// </summary>
        private void DrawRowLine(int row, BlockTableRecord ms, Transaction tr)
        {
            PolygonMesh mesh1 = new PolygonMesh();
            mesh1.NSize = 2;
            mesh1.MSize = 2;
            // The mesh enters model space and the transaction before its vertices, so each vertex
            // is appended to an object already in the database.
            ms.AppendEntity(mesh1);
            tr.AddNewlyCreatedDBObject(mesh1, true);
            AddVertexToMesh(mesh1, new Point3d(0, row * Constants.gridstep, -Constants.linehight), tr);
            AddVertexToMesh(mesh1, new Point3d(0, row * Constants.gridstep, Constants.linehight), tr);
            AddVertexToMesh(mesh1, new Point3d(400, row * Constants.gridstep, -Constants.linehight), tr);
            AddVertexToMesh(mesh1, new Point3d(400, row * Constants.gridstep, Constants.linehight), tr);
        }

        private void DrawColumnLine(int col, BlockTableRecord ms, Transaction tr)
        {
            PolygonMesh mesh1 = new PolygonMesh();
            mesh1.NSize = 2;
            mesh1.MSize = 2;
            ms.AppendEntity(mesh1);
            tr.AddNewlyCreatedDBObject(mesh1, true);
            AddVertexToMesh(mesh1, new Point3d(col * Constants.gridstep, 0, -Constants.linehight), tr);
            AddVertexToMesh(mesh1, new Point3d(col * Constants.gridstep, 0, Constants.linehight), tr);
            AddVertexToMesh(mesh1, new Point3d(col * Constants.gridstep, 400, -Constants.linehight), tr);
            AddVertexToMesh(mesh1, new Point3d(col * Constants.gridstep, 400, Constants.linehight), tr);
        }

        /// <summary>
        /// Draws the disk before setting Player, because the Player setter recolors only when a
        /// mesh id exists; in the other order the new disk would keep its default color.
        /// </summary>
        public void CreatePiece(int col, int row, ePlayer player)
        {
            Piece pt = GameDesc_xy[col, row];
            pt.DrawPiece();
            pt.Player = player;
        }

        private void CreatePiece(int col, int row, ePlayer player, BlockTableRecord ms, Transaction tr)
        {
            Piece pt = GameDesc_xy[col, row];
            pt.DrawPiece(ms, tr);
            pt.Player = player;
        }

        public void DrawDesk()
        {
            TransactionManager transMgr = db.TransactionManager;
            using (Transaction trans = transMgr.StartTransaction())
            {
                BlockTable bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead, false);
                BlockTableRecord ms = (BlockTableRecord)trans.GetObject(bt[BlockTableRecord.ModelSpace],
                                                                        OpenMode.ForWrite, false);
                // Nine lines per direction, indices 0 to 8, bound the eight cells.
                for (int i = 0; i < 9; i++)
                {
                    DrawRowLine(i, ms, trans);
                    DrawColumnLine(i, ms, trans);
                }

                for (int i = 0; i < 8; i++)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        Piece piece = new Piece(i, j);
                        ObjectId id = piece.DrawCell(ms, trans);
                        GameDesc.Add(id, piece);
                        GameDesc_xy[i, j] = piece;
                    }
                }

                // The two players' disks sit on opposite diagonals of the four center squares.
                CreatePiece(3, 4, ePlayer.Human, ms, trans);
                CreatePiece(4, 3, ePlayer.Human, ms, trans);
                CreatePiece(3, 3, ePlayer.PC, ms, trans);
                CreatePiece(4, 4, ePlayer.PC, ms, trans);

                trans.Commit();
            }
        }

        private void AddVertexToMesh(PolygonMesh PolyMesh, Point3d Pt3d, Transaction Trans)
        {
            PolygonMeshVertex meshVert = new PolygonMeshVertex(Pt3d);
            PolyMesh.AppendVertex(meshVert);
            Trans.AddNewlyCreatedDBObject(meshVert, true);
        }
    }
}
