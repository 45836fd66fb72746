/*
 * Draws and updates a score panel to the left of the board. Init stores the active database;
 * DrawPanel, in one transaction, writes fixed labels, four editable text entities whose ids it
 * keeps, and two frames. The four string properties then read or replace those entities' text,
 * each call in a separate short transaction, so they work only after DrawPanel has filled the ids.
 */
using HostMgd.ApplicationServices;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace HostMgdReversi
{
    internal class ScorePanel
    {
        Database db;

        public void Init()
        {
            this.db = Application.DocumentManager.MdiActiveDocument.Database;
        }

        /// <summary>
        /// All coordinates have negative x, placing the panel beside the board, which starts at x =
        /// 0.
        /// </summary>
        public void DrawPanel()
        {
            TransactionManager transMgr = db.TransactionManager;
            using (Transaction trans = transMgr.StartTransaction())
            {
                BlockTable bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead, false);
                BlockTableRecord ms = (BlockTableRecord)trans.GetObject(bt[BlockTableRecord.ModelSpace],
                OpenMode.ForWrite, false);

                DrawText(new Point3d(-256, 360, 0), "Reversi .Net", ms, trans);
                DrawText(new Point3d(-245, 275, 0), "Disks", ms, trans);
                DrawText(new Point3d(-235, 235, 0), "blue:", ms, trans);
                DrawText(new Point3d(-235, 195, 0), "black:", ms, trans);
                // The stored ids are the only link to the editable labels. Both counts start at
                // "2", matching the four starting disks.
                blue_scoreId = DrawText(new Point3d(-135, 235, 0), "2", ms, trans);
                black_scoreId = DrawText(new Point3d(-135, 195, 0), "2", ms, trans);
                curr_actionId = DrawText(new Point3d(-256, 315, 0), "Move: blue", ms, trans);
                leader_Id = DrawText(new Point3d(-256, 80, 0), "Score: draw", ms, trans);

                // Outer frame spans x −295 to −45 and y 0 to 400, the board's height; the inner
                // one, y 170 to 340, encloses the disk-count lines at y 195 to 275.
                DrawRect(-295, 0, -45, 400, ms);
                DrawRect(-265, 170, -90, 340, ms);

                trans.Commit();
            }
        }

        /// <summary>
        /// Each get or set opens the label's DBText by its stored id; before DrawPanel the id is
        /// ObjectId.Null.
        /// </summary>
        public string BlueScore
        {
            get
            {
                return GetText(blue_scoreId);
            }
            set
            {
                ChangeText(blue_scoreId, value);
            }

        }

        public string BlackScore
        {
            get
            {
                return GetText(black_scoreId);
            }
            set
            {
                ChangeText(black_scoreId, value);
            }
        }

        public string CurrentAction
        {
            get
            {
                return GetText(curr_actionId);
            }
            set
            {
                ChangeText(curr_actionId, value);
            }
        }
        public string Leader
        {
            get
            {
                return GetText(leader_Id);
            }
            set
            {
                ChangeText(leader_Id, value);
            }
        }

        /// <summary>
        /// Opens the label for write and commits, so each assignment is saved at once, separately
        /// from any other.
        /// </summary>
        private void ChangeText(ObjectId labelId, string text)
        {
            TransactionManager transMgr = db.TransactionManager;
            using (Transaction trans = transMgr.StartTransaction())
            {
                DBText label = trans.GetObject(labelId, OpenMode.ForWrite, false) as DBText;
                label.TextString = text;
                trans.Commit();
            }
        }

        /// <summary>
        /// Returns without Commit; disposing the uncommitted transaction aborts it, which loses
        /// nothing because the label was only read.
        /// </summary>
        private string GetText(ObjectId labelId)
        {
            TransactionManager transMgr = db.TransactionManager;
            using (Transaction trans = transMgr.StartTransaction())
            {
                DBText label = trans.GetObject(labelId, OpenMode.ForRead, false) as DBText;
                return label.TextString;
            }
        }

        /// <summary>
        /// Adds a 15-unit-high text entity at insertPoint inside the caller's transaction, which
        /// must be committed for the text to persist, and returns its id.
        /// </summary>
        private ObjectId DrawText(Point3d insertPoint, string text, BlockTableRecord btr, Transaction tr)
        {
            DBText stringObj = new DBText();
            stringObj.SetDatabaseDefaults();
            stringObj.TextString = text;
            stringObj.Height = 15;
            stringObj.Position = insertPoint;
            ObjectId retId = btr.AppendEntity(stringObj);
            tr.AddNewlyCreatedDBObject(stringObj, true);
            return retId;
        }

        /// <summary>
        /// Closed rectangle from corner (x1, y1) to (x2, y2); the vertices start at (x2, y2) and go
        /// around, which still traces the same four sides.
        /// </summary>
        private ObjectId DrawRect(int x1, int y1, int x2, int y2, BlockTableRecord ms)
        {
            TransactionManager transMgr = db.TransactionManager;
            Polyline rect = new Polyline();
            rect.SetDatabaseDefaults();
            rect.ColorIndex = 9;

            Point2d pt1 = new Point2d(x1, y1);
            Point2d pt2 = new Point2d(x2, y1);
            Point2d pt3 = new Point2d(x2, y2);
            Point2d pt4 = new Point2d(x1, y2);
            rect.AddVertexAt(0, pt3, 0, 0, 0);
            rect.AddVertexAt(1, pt4, 0, 0, 0);
            rect.AddVertexAt(2, pt1, 0, 0, 0);
            rect.AddVertexAt(3, pt2, 0, 0, 0);

            rect.Closed = true;
            ObjectId retId = ms.AppendEntity(rect);
            // Registered through the database's transaction manager, which places it in the
            // topmost open transaction; DrawRect therefore depends on DrawPanel's transaction
            // being open.
            transMgr.AddNewlyCreatedDBObject(rect, true);

            return retId;
        }

        /// <summary>
        /// Ids of the four editable labels, Null until DrawPanel runs.
        /// </summary>
        ObjectId blue_scoreId = ObjectId.Null;
        ObjectId black_scoreId = ObjectId.Null;
        ObjectId curr_actionId = ObjectId.Null;
        ObjectId leader_Id = ObjectId.Null;
    }
}
