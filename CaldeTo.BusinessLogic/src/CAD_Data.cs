/*
 * Defines the data that one placed manifold assembly carries: supply and return manifolds, the
 * cabinet, its bill of materials and the source file names. The classes are data contracts, and
 * ExportBOM reads them back from an object's XData with JSonSerializer. The constructor fills
 * every nested member so that a new instance never has null parts. AddBOMItem keeps the bill of
 * materials free of duplicate article numbers by merging quantities.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.Runtime.Serialization;


namespace CaldeTo.BusinessLogic
{
    [Serializable]
    [DataContract]
    public class CAD_Data
    {
        [DataMember]
        public Manifold_CAD ManifoldSupply;
        [DataMember]
        public Manifold_CAD ManifoldReturn;
        [DataMember]
        public Cabinet_CAD Cabinet;
        [DataMember]
        public List<BOM_Item_CAD> BOM;

        [DataMember]
        public int BOM_Version = 1;
        [DataMember]
        public string DDQFileName = String.Empty;
        [DataMember]
        public string QPDFileName = String.Empty;
        [DataMember]
        public string Description = String.Empty;
        [DataMember]
        public double InstallationHeight_mm = 0;

        public CAD_Data()
        {
            // These members start non-null so that callers can set fields on them and call
            // AddBOMItem without null checks.
            ManifoldSupply = new Manifold_CAD();
            ManifoldReturn = new Manifold_CAD();
            Cabinet = new Cabinet_CAD();
            BOM = new List<BOM_Item_CAD>();
        }

        public void AddBOMItem(string ArticleNumber, string NRFNumber, string Title, int Amount)
        {
            // Rows are matched on ArticleNumber alone. For example, adding article A with 2 and
            // then A with 3 leaves one row with Amount 5. The NRF number and title of the first
            // row are kept, and later values are ignored.
            BOM_Item_CAD item = BOM.Find(bi => bi.ArticleNumber == ArticleNumber);
            if (item != null)
            {
                item.Amount += Amount;
            }
            else
            {
                BOM.Add(new BOM_Item_CAD(ArticleNumber, NRFNumber, Title, Amount));
            }
        }



        [Serializable]
        [DataContract]
        public class CAD_Object
        {
            /// <summary>
            /// The default placement is the origin, with the direction along +X and the normal
            /// along +Z.
            /// </summary>
            [DataMember]
            public Point3D Position = new Point3D(0, 0, 0);
            [DataMember]
            public Vector3D Direction = new Vector3D(1, 0, 0);
            [DataMember]
            public Vector3D Normal = new Vector3D(0, 0, 1);
            /// <summary>
            /// These are MagiCAD identifiers for the placed object and are empty until it is
            /// placed.
            /// </summary>
            [DataMember]
            public string MC_Handle = String.Empty;
            [DataMember]
            public string MC_SystemID = String.Empty;
            [DataMember]
            public string MC_UserCode = String.Empty;

            public CAD_Object()
            {
            }
        }

        [Serializable]
        [DataContract]
        public class Manifold_CAD : CAD_Object
        {
            [DataMember]
            public uint QPDClassID = 0;
            [DataMember]
            public string QPDID = String.Empty;
            [DataMember]
            public double FeedPipeDiameter = 0;
            [DataMember]
            public string FeedPipePosition = String.Empty;

            [DataMember]
            public uint ValveQBClassID = 0;
            [DataMember]
            public string ValveQBID = String.Empty;
            [DataMember]
            public double ValveLength = 0;
            /// <summary>
            /// This defaults to true, so a straight valve is assumed unless it is set otherwise.
            /// </summary>
            [DataMember]
            public Boolean ValveIsStraight = true;

            public Manifold_CAD()
            {
            }
        }

        [Serializable]
        [DataContract]
        public class Cabinet_CAD : CAD_Object
        {
            // For DDQ file
            [DataMember]
            public string QModelFileName = String.Empty;
            [DataMember]
            public string QModelParams = String.Empty;

            public Cabinet_CAD()
            {
            }
        }


        [Serializable]
        [DataContract]
        public class BOM_Item_CAD
        {
            [DataMember]
            public string ArticleNumber = String.Empty;
            [DataMember]
            public string NRFNumber = String.Empty;
            [DataMember]
            public string Title = String.Empty;
            [DataMember]
            public int Amount = 0;

            /// <summary>
            /// This has no parameterless constructor, so every row is created with all four values.
            /// </summary>
            public BOM_Item_CAD(string _ArticleNumber, string _NRFNumber, string _Title, int _Amount)
            {
                ArticleNumber = _ArticleNumber;
                NRFNumber = _NRFNumber;
                Title = _Title;
                Amount = _Amount;
            }
        }
    }

}
