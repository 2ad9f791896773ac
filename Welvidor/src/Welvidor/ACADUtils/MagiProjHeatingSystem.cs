namespace Welvidor.ACADUtils
{
    /// <summary>
    /// MagiCAD project heating system with its liquid and temperature difference
    /// </summary>
    public class MagiProjHeatingSystem : MagiProjSystem
    {
        /// <summary>
        /// The system's liquid; null when the project gives none
        /// </summary>
        public MagiProjLiquid Liquid { get; protected set; }

        /// <summary>
        /// Temperature difference between supply and return, negative for cooling
        /// </summary>
        public double TemperatureDifference { get; protected set; }

        public MagiProjHeatingSystem(string _ID, string _Name, MagiDefines.EWA_SystemType _SystemTypeID, string _UserCode, MagiProjLiquid _Liquid, double _TemperatureDifference)
            : base(_ID, _Name, _SystemTypeID, _UserCode)
        {
            Liquid = _Liquid;
            TemperatureDifference = _TemperatureDifference;
        }
    }

    /// <summary>
    /// Liquid of a heating system: specific heat capacity [J/(kg K)] and density [kg/m3]
    /// </summary>
    public class MagiProjLiquid
    {
        public double HeatCapacity { get; protected set; }

        public double Density { get; protected set; }

        public MagiProjLiquid(double _HeatCapacity, double _Density)
        {
            HeatCapacity = _HeatCapacity;
            Density = _Density;
        }
    }
}
