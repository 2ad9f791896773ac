namespace CaldeTo.BusinessLogic
{
    /// <summary>
    /// Manifold model of the commands LKSYPW (potable water, on the project's water systems) and
    /// LKSYHC (heating/cooling, on its heating systems); each has its own section of settings
    /// and of the selection server.
    /// </summary>
    public class PotableWater : CaldeToModel
    {
        public PotableWater(string _ACAD_CommandName) : base(_ACAD_CommandName)
        {
        }

        private bool IsHeatingCooling
        { get { return ACAD_CommandName == AppConstants.ACAD_Command_HeatingCooling; } }

        private string Section
        { get { return IsHeatingCooling ? "HeatingCooling" : "PotableWater"; } }

        public override void LoadSettings()
        {
            base.LoadSettings(Section, IsHeatingCooling ? "Heating" : "Water", IsHeatingCooling ? "LKHC" : "LKPW");
        }

        public override void SaveSettings()
        {
            base.SaveSettings(Section);
        }

        public override string GetServerURL()
        {
            return base.GetServerURL(Section);
        }
    }
}
