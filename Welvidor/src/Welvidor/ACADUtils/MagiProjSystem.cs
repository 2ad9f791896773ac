namespace Welvidor.ACADUtils
{
    /// <summary>
    /// Data class holding MagiCAD project system data
    /// </summary>
    public class MagiProjSystem
    {
        /// <summary>
        /// System ID value
        /// </summary>
        public string ID { get; protected set; }

        /// <summary>
        /// System name
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// System type ID
        /// </summary>
        public MagiDefines.EWA_SystemType SystemTypeID { get; protected set; }

        /// <summary>
        /// Title is constructed out of the name and user code
        /// </summary>
        public string Title
        { get { return UserCode + " \"" + Name + "\""; } }

        /// <summary>
        /// System user code
        /// </summary>
        public string UserCode{ get; protected set; }

        /// <summary>
        /// Constructor for the class which initializes the properties
        /// </summary>
        /// <param name="_ID">System ID value</param>
        /// <param name="_Name">System name</param>
        /// <param name="_SystemTypeID">System type ID</param>
        /// <param name="_UserCode">User code</param>
        public MagiProjSystem(string _ID, string _Name, MagiDefines.EWA_SystemType _SystemTypeID, string _UserCode)
        {
            // The properties can only be set here or by a derived class, because their setters are
            // protected.
            ID = _ID;
            Name = _Name;
            SystemTypeID = _SystemTypeID;
            UserCode = _UserCode;
        }
    }
}
