/*
 * Assigns a distinct 32-bit numeric identifier to each kind of header, catalogue type, series,
 * system and setting in MagiQPD. Every listed value fits in the low three bytes, so the top byte
 * of the uint is always zero. Entries are declared in strictly ascending order of the lowest byte,
 * then the middle byte, then the highest byte. This ordering also shows that no two members share
 * a value.
 */
namespace MagiQPD
{    
      /// <summary>
      /// Backed by uint so the ids convert directly to and from 32-bit numbers; casting an unlisted
      /// number still yields a ClassID, so Enum.IsDefined is needed to test membership.
      /// </summary>
      public enum ClassID : uint
    {
        /// <summary>
        /// The lowest byte drives declaration order: this entry and the four after it share 0x30,
        /// the e-prefixed block shares 0x31 and the t-prefixed block shares 0x33.
        /// </summary>
        QpdHeader = 0x303030,
        qpdManufacturer = 0x464d30,
        qpdProductGroup = 0x475030,
        qpdPropertyValueDef = 0x565030,
        StandardText = 0x545330,
        /// <summary>
        /// Within one lowest byte, entries rise by middle byte, then by top byte; this entry comes
        /// before eLuminaireType because its middle byte 0x30 is below 0x31.
        /// </summary>
        eSwitchboardType = 0x353031,
        eLuminaireType = 0x303131,
        eSocketType = 0x303231,
        eSwitchType = 0x303331,
        eBoxType = 0x303431,
        eHeaterType = 0x303531,
        eEquipmentType = 0x303631,
        eOtherType = 0x303931,
        
        /// <summary>
        /// Listed before tSocketType (0x303233) despite the larger full value, since its middle
        /// byte 0x30 is below 0x32.
        /// </summary>
        tMainUnitType = 0x353033,
        tSocketType = 0x303233,
        tSignalType = 0x303333,
        tSubUnitType = 0x303433,
        tSecurityType = 0x303533,
        tAudioVideoType = 0x353533,
        tTeleDataType = 0x303633,
        tFireType = 0x353633,
        tAutomationType = 0x303733,
        tSubstationType = 0x313733,
        tControllerType = 0x323733,
        tProbeType = 0x333733,
        tActuatorType = 0x343733,
        tOtherType = 0x303933,

        /// <summary>
        /// Lowest byte 0x41 throughout; dExtractType and dExhaustType share middle byte 0x45 and
        /// are ordered by top byte, 0x44 before 0x58.
        /// </summary>
        absorptionMaterial = 0x4d4241,
        dCleaningCoverType = 0x434341,
        dExtractType = 0x444541,
        dExhaustType = 0x584541,
        dFanType = 0x414641,
        dFlowDamperType = 0x444641,
        dOutdoorType = 0x444f41,
        dOutdoorGrilleType = 0x474f41,
        dPlenumType = 0x445041,
        dSupplyType = 0x445341,
        dTransferGrilleType = 0x475441,
        dFireDamperType = 0x465841,
        dSilencerType = 0x535841,
        dOtherComponentType = 0x575841,

        de15Type = 0x314242,
        de30Type = 0x334242,
        de45Type = 0x344242,
        de60Type = 0x364242,
        de90Type = 0x394242,
        dElbowType = 0x5f4242,
        dDuctType = 0x5f4442,
        dDuctFlangePartType = 0x504642,
        dJointType = 0x5f4a42,
        dManifoldType = 0x464d42,
        dOutletType = 0x5f4f42,
        dPlugType = 0x5f5042,
        /// <summary>
        /// Its bytes 0x42 and 0x52 place it among the duct parts; it shares both with
        /// dReductionType and precedes it because 0x54 is below 0x5f.
        /// </summary>
        BomReportTemplate = 0x545242,
        dReductionType = 0x5f5242,
        dSpartType = 0x5f5342,
        dTbranchType = 0x5f5442,
        dXbranchType = 0x5f5842,
        dYbranchType = 0x5f5942,
        dOtherPartType = 0x575a42,

        CoolingBeamType = 0x424343,
        FancoilUnitType = 0x434643,

        cableTraySeries = 0x535343,
        cableTrayBendType = 0x425443,
        cableTrayJointType = 0x4a5443,
        cableTrayReducerType = 0x525443,
        cableTraySegmentType = 0x535443,
        cableTrayTBranchType = 0x545443,
        cableTrayXBranchType = 0x585443,

        ductDimMethod = 0x444d44,
        heatDimMethod = 0x484d44,
        sprinklerDimMethod = 0x504d44,
        waterDimMethod = 0x574d44,

        ductFlangeSeries = 0x445346,
        pipeFlangeSeries = 0x505346,
        sewerFlangeSeries = 0x535346,

        hGasComponent = 0x434748,
        hGasDevice = 0x534748,
        hRadiatorType = 0x524848,
        hManifoldType = 0x464d48,
        /// <summary>
        /// Carries the heat block's lowest byte 0x48, so it sits here despite its d prefix.
        /// </summary>
        dPumpType = 0x555048,
        hSubstationType = 0x535348,
        hRadiatorValveType = 0x525648,
        hStopValveType = 0x535648,
        hZoneValveType = 0x5a5648,
        hOtherValveType = 0x5f5648,
        hOtherDeviceType = 0x445848,
        hOtherComponentType = 0x575848,

        InsulationSerie = 0x535349,
        InsulationType = 0x5f5349,

        LiquidType = 0x54514c,
        DuctSerie = 0x53414d,
        TubeSerie = 0x53484d,
        TubeSerieSize = 0x5a484d,
        SewerSerie = 0x53534d,
        SewerSerieSize = 0x5a534d,
        ObjectIdFormat = 0x46494f,
        OtherPartType = 0x50544f,

        hPipeElbowType = 0x5f4250,
        hPipeType = 0x5f4450,
        hPipeFlangePartType = 0x504650,
        hPipeJointType = 0x5f4a50,
        hPipeOutletType = 0x5f4f50,
        hPipePlugType = 0x5f5050,
        hPipeReductionType = 0x5f5250,
        /// <summary>
        /// Falls among the hPipe entries by its lowest byte 0x50 and middle byte 0x53.
        /// </summary>
        PovSettings = 0x455350,
        hPipeTBranchType = 0x5f5450,
        hPipeXBranchType = 0x5f5850,
        xQModel = 0x444d51,
        riGeneralData_r = 0x5f4752,
        riTemplate_r = 0x5f4952,
        x2DSymbol = 0x443253,
        SewerBendType = 0x5f4253,
        SewerPipeType = 0x5f4453,
        SewerFlangePartType = 0x504653,
        sSewerDeviceType = 0x574653,
        SewerJointType = 0x5f4a53,
        sOtherSewerDeviceType = 0x574f53,
        SewerOutletType = 0x5f4f53,
        SewerPlugType = 0x5f5053,
        SewerReductionType = 0x5f5253,
        SewerTBranchType = 0x5f5453,
        sOtherComponentType = 0x575853,
        SewerXBranchType = 0x5f5853,

        /// <summary>
        /// Each system entry shares lowest byte 0x53 and middle byte 0x59 and differs only in the
        /// top byte.
        /// </summary>
        ductSystem = 0x445953,
        electricalSystem = 0x455953,
        heatSystem = 0x485953,
        sprinklerSystem = 0x505953,
        cableRouteSystem = 0x525953,
        sewerSystem = 0x535953,
        dataSystem = 0x545953,
        waterSystem = 0x575953,

        riTextGroupTemplate_r = 0x5f4754,
        ExeClass = 0x584556,
        InstallationCode = 0x434956,
        IPClass = 0x504956,

        wRadiatorType = 0x445257,
        wSprinklerType = 0x505357,
        wWaterDeviceType = 0x445757,

        /// <summary>
        /// Its lowest byte 0x58 is the largest, so it ends the list.
        /// </summary>
        notConnectedPartType = 0x434e58,
    }
}
