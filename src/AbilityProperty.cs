/*
 * Enumerates the adjustable ability settings; members take implicit values in declaration order,
 * from 0 (GustPower) to 21 (SpikeSize), so inserting one renumbers those after it.
 */
namespace SuperBoplBattle;

public enum AbilityProperty
{
    GustPower,
    DashLength,
    DashSpeed,
    EnginePower,
    EngineLifespan,
    BlinkDuration,
    RockDuration,
    RockScale,
    MeteorPower,
    BeamSpeed,
    BeamDuration,
    GrenadeBlowTime,
    SmokeClouds,
    RollWindUp,
    RollDuration,
    MineActivation,
    MineBlowTime,
    MineArea,
    TeleportArea,
    HookLength,
    MagnetHold,
    SpikeSize,
}
