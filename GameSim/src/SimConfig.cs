/*
 * Holds the simulation's tunable numbers as mutable static fields shared across the process, plus
 * a fixed step Dt. Export copies most of them into a new name-to-float dictionary, and Apply
 * writes such a dictionary back, so a set of values can be read out and written back by name.
 * Apply matches keys exactly and ignores any it does not know. It clamps the two Navio multipliers
 * and XpLadeira, and truncates the Xp values to int. MaxVida, the Roll values, StaminaHold,
 * ApoioMargem and InputBufferTicks appear in neither list and change only when code assigns them.
 */
namespace GameSim;

public static class SimConfig
{
    /// <summary>
    /// 1/60 ≈ 0.016667. As a const it is copied into each caller at compile time, and neither
    /// Export nor Apply touches it.
    /// </summary>
    public const float Dt = 1f / 60f;

    /// <summary>
    /// Each call builds a fresh dictionary, so editing the result does not affect the fields. The
    /// index initializer assigns through the indexer, so a repeated key would overwrite the earlier
    /// entry rather than throw. Every key here has a matching case in Apply, so Export followed by
    /// Apply restores the same values as long as they already satisfy Apply's clamps.
    /// </summary>
    public static Dictionary<string, float> Export()
    {
        return new Dictionary<string, float>
        {
            ["RunSpeed"] = RunSpeed,
            ["SprintSpeed"] = SprintSpeed,
            ["SwimSpeed"] = SwimSpeed,
            ["SwimSprintSpeed"] = SwimSprintSpeed,
            ["SwimSprintDrain"] = SwimSprintDrain,
            ["SwimAcceleration"] = SwimAcceleration,
            ["SwimRiseSpeed"] = SwimRiseSpeed,
            ["SwimDiveSpeed"] = SwimDiveSpeed,
            ["SwimBuoyancySpeed"] = SwimBuoyancySpeed,
            ["SwimSurfaceResponse"] = SwimSurfaceResponse,
            ["SwimSurfaceDraft"] = SwimSurfaceDraft,
            ["SwimAirwayHeight"] = SwimAirwayHeight,
            ["SwimBreathSeconds"] = SwimBreathSeconds,
            ["SwimDrownInterval"] = SwimDrownInterval,
            ["SwimDrownDamage"] = SwimDrownDamage,
            ["OceanWaveHeightScale"] = OceanWaveHeightScale,
            ["OceanWavelengthScale"] = OceanWavelengthScale,
            ["OceanWaveSpeedScale"] = OceanWaveSpeedScale,
            ["OceanChopScale"] = OceanChopScale,
            ["OceanFoamScale"] = OceanFoamScale,
            ["OceanSeabedDepth"] = OceanSeabedDepth,
            ["OceanSeabedReliefScale"] = OceanSeabedReliefScale,
            ["OceanShipHeaveResponse"] = OceanShipHeaveResponse,
            ["OceanShipAngularResponse"] = OceanShipAngularResponse,
            ["MundoMeiaLargura"] = MundoMeiaLargura,
            ["MundoMeiaAltura"] = MundoMeiaAltura,
            ["IlhaCelula"] = IlhaCelula,
            ["IlhaOcupacao"] = IlhaOcupacao,
            ["IlhaChanceDeTempero"] = IlhaChanceDeTempero,
            ["IlhaChanceDoSegundoTempero"] = IlhaChanceDoSegundoTempero,
            ["BiomaLatitudeDoExtremo"] = BiomaLatitudeDoExtremo,
            ["BiomaForcaDoExtremo"] = BiomaForcaDoExtremo,
            ["BiomaPorteMinimoEmBlocos"] = BiomaPorteMinimoEmBlocos,
            ["BiomaRelevoDaMontanha"] = BiomaRelevoDaMontanha,
            ["RecifeCelula"] = RecifeCelula,
            ["RecifeOcupacao"] = RecifeOcupacao,
            ["RecifeChanceDeGarrafa"] = RecifeChanceDeGarrafa,
            ["GroundAccel"] = GroundAccel,
            ["AirAccel"] = AirAccel,
            ["NavioEmpuxoMult"] = NavioEmpuxoMult,
            ["NavioInerciaMult"] = NavioInerciaMult,
            ["PirataNivelMinimo"] = PirataNivelMinimo,
            ["PirataMinutosEntreEncontros"] = PirataMinutosEntreEncontros,
            ["PirataSombraDaIlha"] = PirataSombraDaIlha,
            ["PirataCanalMaxM"] = PirataCanalMaxM,
            ["PirataOcupacaoDaRota"] = PirataOcupacaoDaRota,
            ["PirataRaioDaPatrulhaM"] = PirataRaioDaPatrulhaM,
            ["PirataColeiraM"] = PirataColeiraM,
            ["PirataMinutosAteVoltar"] = PirataMinutosAteVoltar,
            ["RespawnEsqueletoSeg"] = RespawnEsqueletoSeg,
            ["RespawnBichoSeg"] = RespawnBichoSeg,
            ["FaunaChanceDeLider"] = FaunaChanceDeLider,
            ["RespawnLongeM"] = RespawnLongeM,
            ["JumpVelocity"] = JumpVelocity,
            ["Gravity"] = Gravity,
            ["MaxFallSpeed"] = MaxFallSpeed,
            ["StepUpHeight"] = StepUpHeight,
            ["StepDownHeight"] = StepDownHeight,
            ["MaxStamina"] = MaxStamina,
            ["StaminaRegen"] = StaminaRegen,
            ["SprintDrain"] = SprintDrain,
            ["ClimbDrain"] = ClimbDrain,
            ["ClimbSpeed"] = ClimbSpeed,
            ["PlayerRadius"] = PlayerRadius,
            ["PlayerHeight"] = PlayerHeight,
            ["MatCobre"] = MatCobre,
            ["MatFerro"] = MatFerro,
            ["MatFerroFrio"] = MatFerroFrio,
            ["MatMitral"] = MatMitral,
            ["MatAdamante"] = MatAdamante,
            ["PesoNoRolamento"] = PesoNoRolamento,
            ["PesoNoBloqueio"] = PesoNoBloqueio,
            ["PesoNaRecargaDoRolo"] = PesoNaRecargaDoRolo,
            ["PesoNaVelocidade"] = PesoNaVelocidade,
            ["PisoDaVelocidade"] = PisoDaVelocidade,
            ["XpReta"] = XpReta,
            ["XpLadeira"] = XpLadeira
        };
    }

    /// <summary>
    /// Walks the given pairs and assigns each known key to its field. Unknown keys fall through the
    /// switch and are ignored, and fields whose keys are absent keep their current values. An empty
    /// dictionary changes nothing, and a null one throws when the foreach starts. Matching is
    /// ordinal and case-sensitive whatever comparer the dictionary uses, so "runspeed" sets
    /// nothing.
    /// </summary>
    public static void Apply(IReadOnlyDictionary<string, float> values)
    {
        foreach (var (key, value) in values)
        {
            // Labels up to OceanShipAngularResponse use nameof and the rest use literals, and both
            // compare the same text. Only nameof labels follow a field rename, while Export's keys
            // are literals throughout and must be kept in step by hand.
            switch (key)
            {
                case nameof(RunSpeed): RunSpeed = value; break;
                case nameof(SprintSpeed): SprintSpeed = value; break;
                case nameof(SwimSpeed): SwimSpeed = value; break;
                case nameof(SwimSprintSpeed): SwimSprintSpeed = value; break;
                case nameof(SwimSprintDrain): SwimSprintDrain = value; break;
                case nameof(SwimAcceleration): SwimAcceleration = value; break;
                case nameof(SwimRiseSpeed): SwimRiseSpeed = value; break;
                case nameof(SwimDiveSpeed): SwimDiveSpeed = value; break;
                case nameof(SwimBuoyancySpeed): SwimBuoyancySpeed = value; break;
                case nameof(SwimSurfaceResponse): SwimSurfaceResponse = value; break;
                case nameof(SwimSurfaceDraft): SwimSurfaceDraft = value; break;
                case nameof(SwimAirwayHeight): SwimAirwayHeight = value; break;
                case nameof(SwimBreathSeconds): SwimBreathSeconds = value; break;
                case nameof(SwimDrownInterval): SwimDrownInterval = value; break;
                case nameof(SwimDrownDamage): SwimDrownDamage = value; break;
                case nameof(OceanWaveHeightScale): OceanWaveHeightScale = value; break;
                case nameof(OceanWavelengthScale): OceanWavelengthScale = value; break;
                case nameof(OceanWaveSpeedScale): OceanWaveSpeedScale = value; break;
                case nameof(OceanChopScale): OceanChopScale = value; break;
                case nameof(OceanFoamScale): OceanFoamScale = value; break;
                case nameof(OceanSeabedDepth): OceanSeabedDepth = value; break;
                case nameof(OceanSeabedReliefScale): OceanSeabedReliefScale = value; break;
                case nameof(OceanShipHeaveResponse): OceanShipHeaveResponse = value; break;
                case nameof(OceanShipAngularResponse): OceanShipAngularResponse = value; break;
                case "MundoMeiaLargura": MundoMeiaLargura = value; break;
                case "MundoMeiaAltura": MundoMeiaAltura = value; break;
                case "IlhaCelula": IlhaCelula = value; break;
                case "IlhaOcupacao": IlhaOcupacao = value; break;
                case "IlhaChanceDeTempero": IlhaChanceDeTempero = value; break;
                case "IlhaChanceDoSegundoTempero": IlhaChanceDoSegundoTempero = value; break;
                case "BiomaLatitudeDoExtremo": BiomaLatitudeDoExtremo = value; break;
                case "BiomaForcaDoExtremo": BiomaForcaDoExtremo = value; break;
                case "BiomaPorteMinimoEmBlocos": BiomaPorteMinimoEmBlocos = value; break;
                case "BiomaRelevoDaMontanha": BiomaRelevoDaMontanha = value; break;
                case "RecifeCelula": RecifeCelula = value; break;
                case "RecifeOcupacao": RecifeOcupacao = value; break;
                case "RecifeChanceDeGarrafa": RecifeChanceDeGarrafa = value; break;
                case "GroundAccel": GroundAccel = value; break;
                case "AirAccel": AirAccel = value; break;
                // Clamped from below: 0 or any negative value becomes 0.1, while 2.0 passes
                // through unchanged.
                case "NavioEmpuxoMult": NavioEmpuxoMult = Math.Max(0.1f, value); break;
                // Floor of 0.02, so Apply never stores a zero or negative NavioInerciaMult; for
                // example, -1 becomes 0.02.
                case "NavioInerciaMult": NavioInerciaMult = Math.Max(0.02f, value); break;
                case "PirataNivelMinimo": PirataNivelMinimo = value; break;
                case "PirataMinutosEntreEncontros": PirataMinutosEntreEncontros = value; break;
                case "PirataSombraDaIlha": PirataSombraDaIlha = value; break;
                case "PirataCanalMaxM": PirataCanalMaxM = value; break;
                case "PirataOcupacaoDaRota": PirataOcupacaoDaRota = value; break;
                case "PirataRaioDaPatrulhaM": PirataRaioDaPatrulhaM = value; break;
                case "PirataColeiraM": PirataColeiraM = value; break;
                case "PirataMinutosAteVoltar": PirataMinutosAteVoltar = value; break;
                case "RespawnEsqueletoSeg": RespawnEsqueletoSeg = value; break;
                case "RespawnBichoSeg": RespawnBichoSeg = value; break;
                case "FaunaChanceDeLider": FaunaChanceDeLider = value; break;
                case "RespawnLongeM": RespawnLongeM = value; break;
                case "JumpVelocity": JumpVelocity = value; break;
                case "Gravity": Gravity = value; break;
                case "MaxFallSpeed": MaxFallSpeed = value; break;
                case "StepUpHeight": StepUpHeight = value; break;
                case "StepDownHeight": StepDownHeight = value; break;
                case "MaxStamina": MaxStamina = value; break;
                case "StaminaRegen": StaminaRegen = value; break;
                case "SprintDrain": SprintDrain = value; break;
                case "ClimbDrain": ClimbDrain = value; break;
                case "ClimbSpeed": ClimbSpeed = value; break;
                case "PlayerRadius": PlayerRadius = value; break;
                case "PlayerHeight": PlayerHeight = value; break;
                case "MatCobre": MatCobre = value; break;
                case "MatFerro": MatFerro = value; break;
                case "MatFerroFrio": MatFerroFrio = value; break;
                case "MatMitral": MatMitral = value; break;
                case "MatAdamante": MatAdamante = value; break;
                case "PesoNoRolamento": PesoNoRolamento = value; break;
                case "PesoNoBloqueio": PesoNoBloqueio = value; break;
                case "PesoNaRecargaDoRolo": PesoNaRecargaDoRolo = value; break;
                case "PesoNaVelocidade": PesoNaVelocidade = value; break;
                case "PisoDaVelocidade": PisoDaVelocidade = value; break;
                // The cast truncates toward zero: 30.9 becomes 30 and -2.7 becomes -2. There is no
                // floor here, unlike XpLadeira.
                case "XpReta": XpReta = (int)value; break;
                // Truncates first and then raises the result to at least 1: 0.5 becomes 0 and then
                // 1, while 260.8 becomes 260.
                case "XpLadeira": XpLadeira = Math.Max(1, (int)value); break;
            }
        }
    }

    /// <summary>
    /// Export reports these defaults until Apply or a direct assignment changes them. Because they
    /// are static, every reader in the process sees the same value.
    /// </summary>
    public static float RunSpeed = 6.5f;
    public static float SprintSpeed = 10.5f;
    public static float SwimSpeed = 3.2f;
    public static float SwimSprintSpeed = 5.4f;
    public static float SwimSprintDrain = 15f;
    public static float SwimAcceleration = 10f;
    public static float SwimRiseSpeed = 3.4f;
    public static float SwimDiveSpeed = 2.8f;
    public static float SwimBuoyancySpeed = 0.8f;
    public static float SwimSurfaceResponse = 9f;
    public static float SwimSurfaceDraft = 0.62f;
    public static float SwimAirwayHeight = 1.52f;
    public static float SwimBreathSeconds = 45f;
    public static float SwimDrownInterval = 1f;
    public static float SwimDrownDamage = 10f;
    public static float OceanWaveHeightScale = 1f;
    public static float OceanWavelengthScale = 1f;
    public static float OceanWaveSpeedScale = 1f;
    public static float OceanChopScale = 1f;
    public static float OceanFoamScale = 1f;
    public static float OceanSeabedDepth = 72f;
    public static float OceanSeabedReliefScale = 1f;
    public static float OceanShipHeaveResponse = 5f;
    public static float OceanShipAngularResponse = 4f;

    // O tamanho do mundo e a densidade das ilhas.
    public static float MundoMeiaLargura = 6000f;
    public static float MundoMeiaAltura = 3000f;

    // Cada quanto a malha do mundo põe uma ilha, em metros.
    public static float IlhaCelula = 700f;

    // Quantas das células têm uma — o resto é água.
    public static float IlhaOcupacao = 0.3f;

    /// <summary>
    /// Both chances are plain fractions that Apply does not range-check, so values outside 0..1 are
    /// stored as given.
    /// </summary>
    public static float IlhaChanceDeTempero = 0.42f;
    public static float IlhaChanceDoSegundoTempero = 0.18f;

    /// <summary>
    /// Exported and applied together with BiomaForcaDoExtremo, BiomaPorteMinimoEmBlocos and
    /// BiomaRelevoDaMontanha, even though those are declared further down. Declaration order does
    /// not matter to Export or Apply.
    /// </summary>
    public static float BiomaLatitudeDoExtremo = 0.55f;

    // Os recifes: quantos dos quadrados em que eles nascem
    // viram um, e quanto dos que viram um têm a garrafa.
    public static float RecifeCelula = 260f;
    /// <summary>
    /// Stored unclamped by Apply, like IlhaOcupacao.
    /// </summary>
    public static float RecifeOcupacao = 0.15f;
    public static float RecifeChanceDeGarrafa = 0.25f;

    /// <summary>
    /// Apply passes both accelerations through without any clamp, so zero or negative values are
    /// kept.
    /// </summary>
    public static float GroundAccel = 90f;
    public static float AirAccel = 30f;

    public static float BiomaForcaDoExtremo = 0.82f;

    /// <summary>
    /// The defaults 1.35 and 0.55 sit above Apply's floors of 0.1 and 0.02, so a round trip through
    /// Export and Apply leaves them unchanged.
    /// </summary>
    public static float NavioEmpuxoMult = 1.35f;
    public static float NavioInerciaMult = 0.55f;

    public static float BiomaPorteMinimoEmBlocos = 470f;
    public static float BiomaRelevoDaMontanha = 1.7f;
    /// <summary>
    /// Kept as a float like every exported value except the two Xp ints, so Apply stores it without
    /// rounding; 10.5 stays 10.5.
    /// </summary>
    public static float PirataNivelMinimo = 10f;
    public static float PirataMinutosEntreEncontros = 3f;
    public static float PirataSombraDaIlha = 1.6f;
    public static float PirataCanalMaxM = 1100f;
    public static float PirataOcupacaoDaRota = 0.35f;
    public static float PirataRaioDaPatrulhaM = 300f;
    public static float PirataColeiraM = 650f;
    public static float PirataMinutosAteVoltar = 12f;
    /// <summary>
    /// RespawnEsqueletoSeg and RespawnBichoSeg share a default of 300, but they are separate keys
    /// and can be set independently.
    /// </summary>
    public static float RespawnEsqueletoSeg = 300f;
    public static float RespawnBichoSeg = 300f;
    public static float FaunaChanceDeLider = 0.25f;
    public static float RespawnLongeM = 70f;

    public static float JumpVelocity = 9.8f;
    public static float Gravity = 30f;
    public static float MaxFallSpeed = 55f;
    /// <summary>
    /// MaxVida has no Export key and no Apply case, so it keeps this value unless code assigns it.
    /// </summary>
    public static float MaxVida = 100f;

    // Role para desviar.
    public static float RollSpeed = 8.2f;
    /// <summary>
    /// The Roll fields are also outside Export and Apply. The defaults of 0.06 for RollInvulInicio
    /// and 0.30 for RollInvulFim are both below RollDuracao's 0.38.
    /// </summary>
    public static float RollDuracao = 0.38f;
    public static float RollCusto = 22f;
    public static float RollInvulInicio = 0.06f;
    public static float RollInvulFim = 0.30f;
    /// <summary>
    /// From here the fields are in Export and Apply again, apart from StaminaHold, ApoioMargem and
    /// InputBufferTicks.
    /// </summary>
    public static float StepUpHeight = 0.62f;
    public static float StepDownHeight = 0.75f;
    public static float MaxStamina = 100f;
    public static float StaminaRegen = 26f;
    public static float SprintDrain = 11f;

    public static float ClimbDrain = 17f;
    public static float ClimbSpeed = 2.7f;
    /// <summary>
    /// StaminaHold has no key in Export or Apply.
    /// </summary>
    public static float StaminaHold = 0.45f;
    public static float PlayerRadius = 0.35f;
    /// <summary>
    /// ApoioMargem is likewise changed only by code.
    /// </summary>
    public static float ApoioMargem = 0.1f;

    public static float PlayerHeight = 1.7f;
    /// <summary>
    /// An int outside Export and Apply; it stays 6 unless code changes it.
    /// </summary>
    public static int InputBufferTicks = 6;

    /// <summary>
    /// The five Mat defaults rise from 1.15 to 2.9, but Apply enforces no ordering between them, so
    /// any value can be stored.
    /// </summary>
    public static float MatCobre = 1.15f;
    public static float MatFerro = 1.35f;
    public static float MatFerroFrio = 1.6f;
    public static float MatMitral = 2.15f;
    public static float MatAdamante = 2.9f;
    /// <summary>
    /// Apply stores the Peso values and PisoDaVelocidade as given, with no floor or ceiling.
    /// </summary>
    public static float PesoNoRolamento = 2.2f;
    public static float PesoNoBloqueio = 1f;
    public static float PesoNaRecargaDoRolo = 0.16f;
    public static float PesoNaVelocidade = 0.03f;
    public static float PisoDaVelocidade = 0.78f;

    /// <summary>
    /// Both Xp fields are ints. Export widens them to float, which is exact at these sizes, and
    /// Apply truncates them back, raising XpLadeira to at least 1.
    /// </summary>
    public static int XpReta = 30;
    public static int XpLadeira = 260;
}
