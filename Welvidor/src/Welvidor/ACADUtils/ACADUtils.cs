/*
 * Wraps AutoCAD editor prompts, geometry math and model-space edits behind WPF Media3D points,
 * vectors and matrices, so callers can pick points, measure distances, select objects and add or
 * erase lines without AutoCAD types. Methods that touch AutoCAD use the active MDI document.
 * Objects travel as hex handle strings: SelectObjects and AddLine produce them, and GetObjectId
 * turns them back into ObjectIds for RemoveObject. MeasureDistance hooks Editor_PointMonitor
 * during its distance prompt so the static tracked point holds the latest cursor position, from
 * which the measured vector is built. Caught exceptions have their message passed to
 * Welvidor.Utils.ApplicationException, and fallback values such as the origin, 0.0 or an empty
 * string are returned instead of rethrowing.
 */
using System;

using System.Windows.Media.Media3D;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;

using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Welvidor.Utils;

namespace Welvidor.ACADUtils
{
    public class ACADUtils
    {
        /// <summary>
        /// Prompts for a point and copies its coordinates into a WPF Point3D; the prompt result's
        /// Value is used without checking its Status. On any exception the origin (0,0,0) is
        /// returned.
        /// </summary>
        public static Point3D AcquirePoint(string text)
        {
            Point3D point;

            try
            {
                Document acaddoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                PromptPointOptions pPtOpts = new PromptPointOptions("");

                // The leading newline puts the prompt on a fresh command-line row.
                pPtOpts.Message = "\n" + text;
                PromptPointResult pPtRes = acaddoc.Editor.GetPoint(pPtOpts);

                point = new Point3D(pPtRes.Value.X, pPtRes.Value.Y, pPtRes.Value.Z);
            }
            catch (System.Exception ex)
            {
                Welvidor.Utils.ApplicationException appException = new Welvidor.Utils.ApplicationException(ex.Message);
                point = new Point3D(0, 0, 0);
            }

            return point;
        }


        /// <summary>
        /// Static state shared between Editor_PointMonitor and MeasureDistance. The monitor writes
        /// mTrackedPoint while mTrackPoint is false, and MeasureDistance resets the flag before
        /// subscribing. In the shown code the flag is only ever set to false, so every monitor
        /// event overwrites the tracked point.
        /// </summary>
        static bool mTrackPoint = false;
        static Autodesk.AutoCAD.Geometry.Point3d mTrackedPoint = new Autodesk.AutoCAD.Geometry.Point3d();


        /// <summary>
        /// Same prompt as AcquirePoint, but with AutoCAD types and an explicit outcome. It returns
        /// true only when the status is OK. Any other status (cancel, none, keyword) or an
        /// exception falls through to the default point (the origin) and false, so the out
        /// parameter is always assigned.
        /// </summary>
        static bool AcquirePoint3d(string text, out Autodesk.AutoCAD.Geometry.Point3d point)
        {
            try
            {
                Document acaddoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                PromptPointOptions pPtOpts = new PromptPointOptions("");

                pPtOpts.Message = "\n" + text;
                PromptPointResult pPtRes = acaddoc.Editor.GetPoint(pPtOpts);

                if (pPtRes.Status == PromptStatus.OK)
                {
                    point = pPtRes.Value;
                    return true;
                }

            }
            catch (System.Exception ex)
            {
                Welvidor.Utils.ApplicationException appException = new Welvidor.Utils.ApplicationException(ex.Message);
            }

            point = new Autodesk.AutoCAD.Geometry.Point3d();
            return false;
        }

        public static void Editor_PromptedForDistance(object sender, PromptDoubleResultEventArgs e)
        {
        }
        /// <summary>
        /// Called by the editor on each cursor move while subscribed. It stores the raw cursor
        /// point, which MeasureDistance reads after its distance prompt ends, so the stored value
        /// is the last position the cursor had.
        /// </summary>
        public static void Editor_PointMonitor(object sender, Autodesk.AutoCAD.EditorInput.PointMonitorEventArgs e)
        {
            //Last point
            if (mTrackPoint == false)
            {
                mTrackedPoint = e.Context.RawPoint;
                mTrackPoint = false;
            }
        }


        /// <summary>
        /// Prompts for a distance and returns its Value regardless of Status. Two Escape characters
        /// are then queued to the command line after the prompt. Returns 0.0 only when an exception
        /// is caught.
        /// </summary>
        public static double GetDistance(string text)
        {
            try
            {
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                PromptDistanceOptions distanceOptions = new PromptDistanceOptions(text + "\n");

                // Adds a keyword whose global name is a carriage return, with empty local and
                // display names, hidden (visible false) and enabled.
                distanceOptions.Keywords.Add("\r", "", "", false, true);

                PromptDoubleResult distanceResult = doc.Editor.GetDistance(distanceOptions);

                doc.SendStringToExecute("\x1B\x1B", false, false, false);

                return distanceResult.Value;
            }
            catch (System.Exception ex)
            {
                Welvidor.Utils.ApplicationException appException = new Welvidor.Utils.ApplicationException(ex.Message);
                return 0.0;
            }
        }
        /// <summary>
        /// Picks a start point, then runs a distance prompt rubber-banded from it and turns the
        /// last cursor position into a vector. On success startPoint gets the start with Z forced
        /// to 0 and vector gets the offset to the cursor. On a failed pick or a non-OK, non-keyword
        /// distance result it returns false, leaves both ref arguments unchanged and queues Escape
        /// characters.
        /// </summary>
        public static bool MeasureDistance(string text, ref Point3D startPoint, ref Vector3D vector)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            bool bRetVal = true;
            try
            {
                mTrackPoint = false;
                // Subscribed before any prompt so the tracked point follows the cursor during both
                // prompts. It is removed again below in all cases, because the removal sits after
                // the try/catch.
                doc.Editor.PointMonitor += new PointMonitorEventHandler(Editor_PointMonitor);

                Autodesk.AutoCAD.Geometry.Point3d startCADPoint;

                bRetVal = AcquirePoint3d(text, out startCADPoint);
                if (bRetVal)
                {
                    // The start is flattened to Z = 0, so the vector's Z is the tracked point's Z.
                    startCADPoint = new Autodesk.AutoCAD.Geometry.Point3d(startCADPoint.X, startCADPoint.Y, 0.0);

                    PromptDistanceOptions distanceOptions = new PromptDistanceOptions("");
                    // The base point makes the editor measure from the picked start and draw a
                    // rubber band line from it.
                    distanceOptions.BasePoint = startCADPoint;
                    distanceOptions.UseBasePoint = true;

                    distanceOptions.Keywords.Add("\r", "", "", false, true);

                    PromptDoubleResult distanceResult = doc.Editor.GetDistance(distanceOptions);

                    // A keyword result counts as success too, so input answered through the hidden
                    // keyword still yields a vector from the tracked point.
                    if (distanceResult.Status == PromptStatus.OK || distanceResult.Status == PromptStatus.Keyword)
                    {
                        bool bOrthMode = false;

                        // The monitor's raw point is mapped with the inverse of the current UCS
                        // matrix so it is expressed in the same coordinates as the picked start
                        // point before subtracting.
                        Autodesk.AutoCAD.Geometry.Point3d lastCADPoint = mTrackedPoint.TransformBy(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem.Inverse());

                        bOrthMode = IsOrthModeOn();

                        // Example: start (0,0,0) and cursor at (5,2,0) give (5,2,0); with ortho
                        // on, X (5) is longer than Y (2), so Y is zeroed and the result is
                        // (5,0,0).
                        Vector3D vec = new Vector3D(lastCADPoint.X - startCADPoint.X, lastCADPoint.Y - startCADPoint.Y, lastCADPoint.Z - startCADPoint.Z);
                        if (bOrthMode)
                        {
                            Autodesk.AutoCAD.Geometry.Vector2d vectorX = new Autodesk.AutoCAD.Geometry.Vector2d(lastCADPoint.X - startCADPoint.X, 0);
                            Autodesk.AutoCAD.Geometry.Vector2d vectorY = new Autodesk.AutoCAD.Geometry.Vector2d(0, lastCADPoint.Y - startCADPoint.Y);

                            double dlengthX = vectorX.Length;
                            double dlengthY = vectorY.Length;

                            // Only the shorter planar component is cleared. When both have equal
                            // length, neither is cleared and the diagonal vector is kept.
                            if (dlengthX < dlengthY)
                                vec.X = 0;
                            else
                                if (dlengthY < dlengthX)
                                vec.Y = 0;
                        }

                        vector = vec;
                        startPoint = AcadPointToDotNetPoint(startCADPoint);
                        bRetVal = true;
                    }
                    else
                    {
                        bRetVal = false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Welvidor.Utils.ApplicationException appException = new Welvidor.Utils.ApplicationException(ex.Message);
            }

            doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_PointMonitor);
            if (!bRetVal)
                doc.SendStringToExecute("\x1B\x1B", false, false, false);

            return bRetVal;
        }

        /// <summary>
        /// Coordinate-for-coordinate conversions between the WPF Media3D types and the AutoCAD
        /// geometry types. The four helpers below copy X, Y and Z without any transformation.
        /// </summary>
        static Point3D AcadPointToDotNetPoint(Autodesk.AutoCAD.Geometry.Point3d acadPoint)
        {
            return new Point3D(acadPoint.X, acadPoint.Y, acadPoint.Z);
        }

        static Autodesk.AutoCAD.Geometry.Point3d dotNetPointToAcadPoint(Point3D dotNetPoint)
        {
            return new Autodesk.AutoCAD.Geometry.Point3d(dotNetPoint.X, dotNetPoint.Y, dotNetPoint.Z);
        }

        static Vector3D AcadVectorToDotNetVector(Autodesk.AutoCAD.Geometry.Vector3d acadVector)
        {
            return new Vector3D(acadVector.X, acadVector.Y, acadVector.Z);
        }
        static Autodesk.AutoCAD.Geometry.Vector3d dotNetVectorToAcadVector(Vector3D dotNetVector)
        {
            return new Autodesk.AutoCAD.Geometry.Vector3d(dotNetVector.X, dotNetVector.Y, dotNetVector.Z);
        }

        /// <summary>
        /// Applies the current UCS matrix, which maps UCS coordinates to world coordinates.
        /// Transforming a vector ignores the matrix translation, so only the UCS rotation affects
        /// the result.
        /// </summary>
        public static Vector3D TransformByUCS(Vector3D vector)
        {
            Autodesk.AutoCAD.Geometry.Vector3d acadVector = dotNetVectorToAcadVector(vector);
            acadVector = acadVector.TransformBy(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem);
            return AcadVectorToDotNetVector(acadVector);
        }

        /// <summary>
        /// Point overload: unlike the vector case, the UCS origin offset is added as well.
        /// </summary>
        public static Point3D TransformByUCS(Point3D point)
        {
            Autodesk.AutoCAD.Geometry.Point3d acadPoint = dotNetPointToAcadPoint(point);
            acadPoint = acadPoint.TransformBy(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem);

            return AcadPointToDotNetPoint(acadPoint);
        }

        /// <summary>
        /// Prompts for a selection and returns the handles of the selected entities as lowercase
        /// hex strings. bSingleOnly limits the prompt to one pick. retVal maps the prompt status:
        /// OK gives OK, Cancel gives Cancelled, Error gives Error, and any other status also gives
        /// OK with an empty list. If an exception is caught, retVal is left as the caller passed
        /// it.
        /// </summary>
        public static AcadHandlesList SelectObjects(string prompt, ref SelectObjectsRetVal retVal, bool bSingleOnly)
        {
            AcadHandlesList entities = new AcadHandlesList();
            
            try
            {
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

                // The transaction is used only to open the selected objects for read. It is
                // disposed without Commit.
                using (Transaction trans = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        PromptSelectionOptions selectionOptions = new PromptSelectionOptions();
                        selectionOptions.SingleOnly = bSingleOnly;
                        selectionOptions.SinglePickInSpace = bSingleOnly;
                        selectionOptions.MessageForAdding = prompt;

                        PromptSelectionResult selectionResult = doc.Editor.GetSelection(selectionOptions);

                        if (selectionResult.Status == PromptStatus.OK)
                        {
                            SelectionSet selectionSet = selectionResult.Value;

                            foreach (SelectedObject foundObject in selectionSet)
                            {
                                if (foundObject != null)
                                {
                                    // The 'as' cast skips selected objects that are not entities,
                                    // so the list can be shorter than the selection set.
                                    Entity entityToAdd = trans.GetObject(foundObject.ObjectId, OpenMode.ForRead) as Entity;

                                    if (entityToAdd != null)
                                    {
                                        // Convert.ToString with base 16 gives the handle's value
                                        // in hex, e.g. 42 becomes "2a". GetObjectId parses this
                                        // form back.
                                        entities.Add(Convert.ToString(entityToAdd.Handle.Value, 16));
                                    }
                                }
                            }

                            retVal = SelectObjectsRetVal.OK;
                        }
                        else
                            if (selectionResult.Status == PromptStatus.Cancel)
                                retVal = SelectObjectsRetVal.Cancelled;
                            else
                                if (selectionResult.Status == PromptStatus.Error)
                                    retVal = SelectObjectsRetVal.Error;
                                else
                                    retVal = SelectObjectsRetVal.OK;
                    }
                    catch (System.Exception ex)
                    {
                        trans.Abort();
                        Welvidor.Utils.ApplicationException appException = new Welvidor.Utils.ApplicationException(ex.Message);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Welvidor.Utils.ApplicationException appException = new Welvidor.Utils.ApplicationException(ex.Message);
            }

            return entities;
        }

        /// <summary>
        /// Rotates a point about the XY origin by the signed angle from angleFrom to angleTo.
        /// Example: from (1,0) at angle 0 to (0,1) at angle π/2 rotates the point (2,0,5) to
        /// (0,2,5).
        /// </summary>
        public static Point3D RotateVectorByAngle(Vector3D angleFrom, Vector3D angleTo, Point3D rotateByAngle)
        {
            Autodesk.AutoCAD.Geometry.Vector2d angleFrom2d = new Autodesk.AutoCAD.Geometry.Vector2d(angleFrom.X, angleFrom.Y);
            Autodesk.AutoCAD.Geometry.Vector2d angleTo2d = new Autodesk.AutoCAD.Geometry.Vector2d(angleTo.X, angleTo.Y);

            Autodesk.AutoCAD.Geometry.Vector2d rotateBy2d = new Autodesk.AutoCAD.Geometry.Vector2d(rotateByAngle.X, rotateByAngle.Y);

            // The difference of the two directions' angles is signed, so the rotation follows the
            // from-to direction; Z of all inputs is ignored and the point keeps its Z.
            double dangle = angleTo2d.Angle - angleFrom2d.Angle;

            // RotateBy turns counterclockwise for a positive angle in radians.
            rotateBy2d = rotateBy2d.RotateBy(dangle);

            rotateByAngle.X = rotateBy2d.X;
            rotateByAngle.Y = rotateBy2d.Y;

            return rotateByAngle;
        }

        /// <summary>
        /// Rotates the vector's X and Y about the Z axis by angle radians, counterclockwise when
        /// positive, and keeps Z. Vector3D is a struct, so the caller's variable is not changed.
        /// Only the returned copy is rotated.
        /// </summary>
        public static Vector3D RotateVector(Vector3D vector, double angle)
        {
            Autodesk.AutoCAD.Geometry.Vector2d rotateBy2d = new Autodesk.AutoCAD.Geometry.Vector2d(vector.X, vector.Y);
            Autodesk.AutoCAD.Geometry.Vector2d newVector = rotateBy2d.RotateBy(angle);

            vector.X = newVector.X;
            vector.Y = newVector.Y;
            return vector;
        }

        /// <summary>
        /// Returns the unsigned angle between the two 3D vectors in radians, in the range 0 to π.
        /// Example: (1,0,0) and (0,-1,0) give π/2, the same as (1,0,0) and (0,1,0), so the turning
        /// direction is lost.
        /// </summary>
        public static double GetAngle(Vector3D vector1, Vector3D vector2)
        {
            Autodesk.AutoCAD.Geometry.Vector3d acadVector1 = new Autodesk.AutoCAD.Geometry.Vector3d(vector1.X, vector1.Y, vector1.Z);
            Autodesk.AutoCAD.Geometry.Vector3d acadVector2 = new Autodesk.AutoCAD.Geometry.Vector3d(vector2.X, vector2.Y, vector2.Z);

            return acadVector1.GetAngleTo(acadVector2);
        }

        /// <summary>
        /// Builds a 4x4 translation matrix in row-major order: an identity 3x3 block with the move
        /// vector in the last column (elements 3, 7 and 11), then applies it. Example: (1,2,3)
        /// moved by (10,0,-1) becomes (11,2,2).
        /// </summary>
        public static Point3D MovePointByVector(Point3D position, Vector3D moveByVector)
        {
            double[] matrixArray = new double[16];
            matrixArray[0] = 1.0;
            matrixArray[1] = 0.0f;
            matrixArray[2] = 0.0f;
            matrixArray[3] = moveByVector.X;
            matrixArray[4] = 0.0;
            matrixArray[5] = 1.0;
            matrixArray[6] = 0.00;
            matrixArray[7] = moveByVector.Y;
            matrixArray[8] = 0.0;
            matrixArray[9] = 0.0;
            matrixArray[10] = 1.0;
            matrixArray[11] = moveByVector.Z;

            matrixArray[12] = 0.0;
            matrixArray[13] = 0.0;
            matrixArray[14] = 0.0;
            matrixArray[15] = 1.0;

            Autodesk.AutoCAD.Geometry.Matrix3d mat = new Autodesk.AutoCAD.Geometry.Matrix3d(matrixArray);
            Autodesk.AutoCAD.Geometry.Point3d newPoint = new Autodesk.AutoCAD.Geometry.Point3d(position.X, position.Y, position.Z);

            newPoint = newPoint.TransformBy(mat);

            return new Point3D(newPoint.X, newPoint.Y, newPoint.Z);
        }
        /// <summary>
        /// Queues two Escape characters to the active document's command line so any running
        /// command is cancelled after the current call returns.
        /// </summary>
        public static void CancelCommand()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            doc.SendStringToExecute("\x1B\x1B", false, false, false);
        }
        /// <summary>
        /// Creates a line in model space and returns its handle as a string, or an empty string on
        /// failure. The given points are taken as UCS coordinates: the line is transformed by the
        /// current UCS matrix into world coordinates before it is appended.
        /// </summary>
        public static string AddLine(Point3D startPoint, Point3D endPoint)
        {
            try
            {
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

                // The document lock allows the database to be modified even when the call comes
                // from outside a command context.
                using (doc.LockDocument())
                using (Transaction trans = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        // Open the Block table for read
                        BlockTable acBlkTbl = trans.GetObject(doc.Database.BlockTableId, OpenMode.ForRead) as BlockTable;

                        BlockTableRecord btr = trans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                        Line newLine = new Line(new Autodesk.AutoCAD.Geometry.Point3d(startPoint.X, startPoint.Y, startPoint.Z), new Autodesk.AutoCAD.Geometry.Point3d(endPoint.X, endPoint.Y, endPoint.Z));

                        newLine.TransformBy(doc.Editor.CurrentUserCoordinateSystem);

                        // AppendEntity adds the line to model space, and AddNewlyCreatedDBObject
                        // ties it to the transaction. Without the latter the transaction would not
                        // manage the new line.
                        var objId = btr.AppendEntity(newLine);

                        trans.AddNewlyCreatedDBObject(newLine, true);

                        trans.Commit();

                        // The handle string is in hex, the same form that GetObjectId parses.
                        return objId.Handle.ToString();
                    }
                    catch (System.Exception ex)
                    {
                        trans.Abort();
                        Welvidor.Utils.ApplicationException appException = new Welvidor.Utils.ApplicationException(ex.Message);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Welvidor.Utils.ApplicationException appException = new Welvidor.Utils.ApplicationException(ex.Message);
            }

            return "";
        }

        /// <summary>
        /// Erases the entity with the given hex handle inside a locked, committed transaction. A
        /// bad handle string, or an object that is not an Entity (the cast fails), is caught and
        /// the drawing is left unchanged.
        /// </summary>
        public static void RemoveObject(string handle)
        {
            try
            {
                ObjectId objectId = GetObjectId(handle);
                bool bOpened = true;

                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

                using (doc.LockDocument())
                using (Transaction trans = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        // Open the object for write
                        Entity ent = (Entity)trans.GetObject(objectId, OpenMode.ForWrite);
                        ent.Erase();

                        trans.Commit();
                    }
                    catch (System.Exception ex)
                    {
                        trans.Abort();
                        Welvidor.Utils.ApplicationException appException = new Welvidor.Utils.ApplicationException(ex.Message);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Welvidor.Utils.ApplicationException appException = new Welvidor.Utils.ApplicationException(ex.Message);
            }
        }

        /// <summary>
        /// Parses a hex handle string, e.g. "2a" to 42, and looks it up in the active database
        /// without creating an entry. A non-hex string makes Convert.ToInt64 throw a
        /// FormatException, which this method does not catch.
        /// </summary>
        public static Autodesk.AutoCAD.DatabaseServices.ObjectId GetObjectId(string handleStr)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            long handleInt = Convert.ToInt64(handleStr, 16);
            Handle handle = new Handle(handleInt);


            return doc.Database.GetObjectId(false, handle, 0);
        }
        /// <summary>
        /// Reads the ORTHOMODE system variable. Any value above zero counts as on.
        /// </summary>
        public static bool IsOrthModeOn()
        {
            object objModeValue = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("ORTHOMODE");

            int nModeValue = Convert.ToInt32(objModeValue);
            return nModeValue > 0;
        }
        
        /// <summary>
        /// Builds a matrix that aligns the world axes onto the current UCS origin and axes, then
        /// applies it. This maps a point given in UCS coordinates to world coordinates. The initial
        /// values of mat and pointTransformed are overwritten before use.
        /// </summary>
        public static Point3D TransformPointToWCS(Point3D pointToTransform)
        {
            var acadPoint = dotNetPointToAcadPoint(pointToTransform);

            // get a reference to the active document and editor

            Autodesk.AutoCAD.ApplicationServices.Document dwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.EditorInput.Editor ed = dwg.Editor;

            Autodesk.AutoCAD.Geometry.Point3d pointTransformed = new Autodesk.AutoCAD.Geometry.Point3d();
            Autodesk.AutoCAD.Geometry.Matrix3d mat = new Autodesk.AutoCAD.Geometry.Matrix3d();

            Autodesk.AutoCAD.Geometry.Matrix3d ucsMatrix = ed.CurrentUserCoordinateSystem;
            Autodesk.AutoCAD.Geometry.CoordinateSystem3d ucs = ucsMatrix.CoordinateSystem3d;

            mat = Autodesk.AutoCAD.Geometry.Matrix3d.AlignCoordinateSystem(
                Autodesk.AutoCAD.Geometry.Point3d.Origin,
                Autodesk.AutoCAD.Geometry.Vector3d.XAxis,
                Autodesk.AutoCAD.Geometry.Vector3d.YAxis,
                Autodesk.AutoCAD.Geometry.Vector3d.ZAxis,

                ucs.Origin,
                ucs.Xaxis,
                ucs.Yaxis,
                ucs.Zaxis);

            // Example: with a UCS origin at (10,0,0) and world-aligned axes, the UCS point (1,1,0)
            // becomes (11,1,0).
            pointTransformed = acadPoint.TransformBy(mat);

            return AcadPointToDotNetPoint(pointTransformed);
        }
        /// <summary>
        /// Vector version of TransformPointToWCS. Transforming a vector applies only the rotation
        /// of the aligning matrix, so the UCS origin has no effect on the result.
        /// </summary>
        public static Vector3D TransformVectorToWCS(Vector3D vectorToTransform)
        {
            Autodesk.AutoCAD.Geometry.Vector3d acadVector = dotNetVectorToAcadVector(vectorToTransform);

            // get a reference to the active document and editor


            Autodesk.AutoCAD.ApplicationServices.Document dwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.EditorInput.Editor ed = dwg.Editor;

            Autodesk.AutoCAD.Geometry.Vector3d vectorTransformed = new Autodesk.AutoCAD.Geometry.Vector3d();
            Autodesk.AutoCAD.Geometry.Matrix3d mat = new Autodesk.AutoCAD.Geometry.Matrix3d();

            Autodesk.AutoCAD.Geometry.Matrix3d ucsMatrix = ed.CurrentUserCoordinateSystem;
            Autodesk.AutoCAD.Geometry.CoordinateSystem3d ucs = ucsMatrix.CoordinateSystem3d;

            mat = Autodesk.AutoCAD.Geometry.Matrix3d.AlignCoordinateSystem(
                Autodesk.AutoCAD.Geometry.Point3d.Origin,
                Autodesk.AutoCAD.Geometry.Vector3d.XAxis,
                Autodesk.AutoCAD.Geometry.Vector3d.YAxis,
                Autodesk.AutoCAD.Geometry.Vector3d.ZAxis,

                ucs.Origin,
                ucs.Xaxis,
                ucs.Yaxis,
                ucs.Zaxis);

            vectorTransformed = acadVector.TransformBy(mat);

            return AcadVectorToDotNetVector(vectorTransformed);
        }
        /// <summary>
        /// Builds the matrix that maps the frame (p0, dir0, nor0) onto (p1, dir1, nor1). Each
        /// direction is the frame's X axis and each normal is its Z axis. The AutoCAD matrix's 16
        /// elements are then copied in row order into a WPF Matrix3D.
        /// </summary>
        public static Matrix3D AlignCoordinateSystem(Point3D p0, Vector3D dir0, Vector3D nor0, Point3D p1, Vector3D dir1, Vector3D nor1)
        {
            Autodesk.AutoCAD.Geometry.Vector3d acadDir0 = new Autodesk.AutoCAD.Geometry.Vector3d(dir0.X, dir0.Y, dir0.Z);
            Autodesk.AutoCAD.Geometry.Vector3d acadNor0 = new Autodesk.AutoCAD.Geometry.Vector3d(nor0.X, nor0.Y, nor0.Z);

            Autodesk.AutoCAD.Geometry.Vector3d acadDir1 = new Autodesk.AutoCAD.Geometry.Vector3d(dir1.X, dir1.Y, dir1.Z);
            Autodesk.AutoCAD.Geometry.Vector3d acadNor1 = new Autodesk.AutoCAD.Geometry.Vector3d(nor1.X, nor1.Y, nor1.Z);

            // The Y axis is derived as normal × direction, which for a right-handed frame gives Z
            // × X = Y. If a direction is parallel to its normal, this cross product is zero and
            // the frame has no usable Y axis.
            Autodesk.AutoCAD.Geometry.Vector3d acadcross0 = acadNor0.CrossProduct(acadDir0);
            Autodesk.AutoCAD.Geometry.Vector3d acadcross1 = acadNor1.CrossProduct(acadDir1);

            Autodesk.AutoCAD.Geometry.Matrix3d mat = Autodesk.AutoCAD.Geometry.Matrix3d.AlignCoordinateSystem(
                            new Autodesk.AutoCAD.Geometry.Point3d(p0.X, p0.Y, p0.Z),
                            acadDir0,
                            acadcross0,
                            acadNor0,
                            new Autodesk.AutoCAD.Geometry.Point3d(p1.X, p1.Y, p1.Z),
                            acadDir1,
                            acadcross1,
                            acadNor1);

            // mat[r,c] goes into row r of the WPF constructor, so the AutoCAD translation column
            // (mat[0,3], mat[1,3], mat[2,3]) lands in M14, M24 and M34.
            return new Matrix3D(mat[0, 0], mat[0, 1], mat[0, 2], mat[0, 3],
                                mat[1, 0], mat[1, 1], mat[1, 2], mat[1, 3],
                                mat[2, 0], mat[2, 1], mat[2, 2], mat[2, 3],
                                mat[3, 0], mat[3, 1], mat[3, 2], mat[3, 3]);
        }

    }
}
