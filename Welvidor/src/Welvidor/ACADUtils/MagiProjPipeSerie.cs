namespace Welvidor.ACADUtils
{
    /// <summary>
    /// MagiCAD project pipe series
    /// </summary>
    public class MagiProjPipeSerie
    {
        public string ID { get; protected set; }

        public string UserCode { get; protected set; }

        public string Name { get; protected set; }

        /// <summary>
        /// Title is constructed out of the user code and name, as for systems
        /// </summary>
        public string Title
        { get { return UserCode + " \"" + Name + "\""; } }

        public MagiProjPipeSerie(string _ID, string _UserCode, string _Name)
        {
            ID = _ID;
            UserCode = _UserCode;
            Name = _Name;
        }
    }
}
