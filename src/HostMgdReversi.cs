/*
 * Registers the Play command, which creates a Game, calls its Init, fits the view to the drawing,
 * then calls Play. PrepareScreen switches the current view to the Conceptual visual style with
 * Gouraud shading and refreshes the drawing extents. It maps those extents into display
 * coordinates and sets the view's height, width and center so the whole drawing fits while the
 * view keeps its aspect ratio.
 */
using Teigha.Runtime;
using HostMgd.ApplicationServices;
using HostMgd.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace HostMgdReversi
{
    public class HostMgdReversi
    {
        [CommandMethod("Play")]
        public void PlayReversiGame()
        {
            // Init runs before PrepareScreen so that the zoom-to-fit sees whatever Init adds to the
            // drawing.
            Game game = new Game();
            game.Init();
            PrepareScreen();
            game.Play();
        }

        private void PrepareScreen()
        {
            // Get the current document and database, and start a transaction
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor acDocEd = Application.DocumentManager.MdiActiveDocument.Editor;
            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                DBDictionary vStyle = acTrans.GetObject(acCurDb.VisualStyleDictionaryId, OpenMode.ForRead) as DBDictionary;
                ViewTableRecord view = acDocEd.GetCurrentView();
                view.VisualStyleId = vStyle.GetAt("Conceptual");
                view.RenderMode = ViewTableRecordRenderMode.GouraudShaded;
                // Recomputes Extmin and Extmax so the fit below covers the entities just drawn.
                acCurDb.UpdateExt(true);

                // Get the aspect ratio of the view
                double areaAspect = view.Width / view.Height;

                // Transformation matrix from WCS to DCS
                Matrix3d matWCS2DCS = Matrix3d.PlaneToWorld(view.ViewDirection);
                matWCS2DCS = Matrix3d.Displacement(view.Target - Point3d.Origin) * matWCS2DCS;
                matWCS2DCS = Matrix3d.Rotation(-view.ViewTwist, view.ViewDirection, view.Target) * matWCS2DCS;
                // The product so far maps display to world coordinates; inverting it gives the
                // world-to-display transform.
                matWCS2DCS = matWCS2DCS.Inverse();

                Point3d plMin = acCurDb.Extmin;
                Point3d plMax = acCurDb.Extmax;

                // Transform to DCS
                Extents3d extents3D = new Extents3d(plMin, plMax);
                // Measuring the box in display coordinates makes dX and dY the width and height as
                // seen on screen.
                extents3D.TransformBy(matWCS2DCS);

                double dX = extents3D.MaxPoint.X - extents3D.MinPoint.X;
                double dY = extents3D.MaxPoint.Y - extents3D.MinPoint.Y;
                Point2d center2d = new Point2d((extents3D.MaxPoint.X +
                                                extents3D.MinPoint.X) * 0.5,
                                               (extents3D.MaxPoint.Y +
                                                extents3D.MinPoint.Y) * 0.5);
                // To fit the current screen
                if (dX > (dY * areaAspect))
                    dY = dX / areaAspect;

                // Update the view port
                view.Height = dY;
                // Example: aspect 2 and extents 1000 × 400 give dY = 500, width 1000; extents 700
                // × 400 leave dY = 400, width 800. Either way the larger need wins and the aspect
                // is unchanged.
                view.Width = dY * areaAspect;
                view.CenterPoint = center2d;
                // GetCurrentView returned a copy, so the edits reach the screen only through
                // SetCurrentView.
                acDocEd.SetCurrentView(view);
                acTrans.Commit();
            }
        }
    }
}
