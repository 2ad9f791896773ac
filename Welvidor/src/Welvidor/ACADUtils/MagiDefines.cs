namespace Welvidor.ACADUtils
{
    /// <summary>
    /// Contains common MagiCAD definitions that are used by multiple classes inside the plugin
    /// </summary>
    public class MagiDefines
    {
        /// <summary>
        /// Numeric values are not unique: OVERPRESSURE equals SUPPLY (0) and UNDERPRESSURE equals
        /// EXTRACT (1). So ToString and comparisons cannot tell these members apart.
        /// </summary>
        public enum EWA_SystemType
        {
            /// <summary>
            /// -1 is used when no type has been determined.
            /// </summary>
            EWA_SUBSYSTEMTYPE_NONE = -1,        //	Undetermined
            EWA_SUBSYSTEMTYPE_OUTDOOR = 3,	    //	Fresh air intake
            EWA_SUBSYSTEMTYPE_SUPPLY = 0,	    //	Supply air
            EWA_SUBSYSTEMTYPE_EXTRACT = 1,	    //	Extract air
            EWA_SUBSYSTEMTYPE_EXHAUST = 2,	    //	Exhaust air
            EWA_SYSTEMTYPE_HEAT = 20,		    //	Heating
            EWA_SYSTEMTYPE_HEAT_RETURN = 21,    //	Heat return
            EWA_SYSTEMTYPE_WATER = 30,		    //	Cold water
            EWA_SYSTEMTYPE_WATER_WARM = 31,	    //	Warm water
            EWA_SYSTEMTYPE_WATER_RETURN = 32,   //	Wat.return
            EWA_SYSTEMTYPE_SEWER = 40,		    //	Sewerage
            EWA_SYSTEMTYPE_PIPING = 50,		    //	Other piping
            EWA_SYSTEMTYPE_SPRINKLER = 60,	    //	Fire extinguishing
            EWA_SYSTEMTYPE_GAS = 80,		    //	Gas
            EWA_SYSTEMTYPE_OTHERS = 70,		    //	Other systems
            /// <summary>
            /// The cable pressure values reuse 0 and 1, so their meaning depends on the system the
            /// value belongs to.
            /// </summary>
            EWA_SYSTEMTYPE_OVERPRESSURE = 0,	// Cable system for overpressure - positive pressure (default)
            EWA_SYSTEMTYPE_UNDERPRESSURE = 1,	// Cable system for underpressure - negative pressure
            /// <summary>
            /// The supply and the return side of a hydraulic (heating or cooling) system.
            /// </summary>
            EWA_HydraulicSystem = EWA_SYSTEMTYPE_HEAT,
            EWA_HydraulicReturn = EWA_SYSTEMTYPE_HEAT_RETURN,
        }

        /// <summary>
        /// This is the system ID used for other systems.
        /// </summary>
        public const int EWA_SYSTEMID_OTHERS = 11;
        /// <summary>
        /// These are length limits for the system code and the system name.
        /// </summary>
        public const int EWA_SYSTEM_CODELEN = 8;
        public const int EWA_SYSTEM_NAMELEN = 30;
    }
}
