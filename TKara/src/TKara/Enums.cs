namespace TKara
{
    /// <summary>
    /// The game's modes. The three score-attack modes come first because their values index the
    /// arrays of three (local scores, leaderboard ids, statistics): 0 the timed mode, 1 direct
    /// hit, 2 limited moves. The timed mode is known under several names.
    /// </summary>
    public enum GameMode
    {
        TimeAttack = 0,
        Time = TimeAttack,
        TimeMode = TimeAttack,
        TimeTrial = TimeAttack,
        Normal = TimeAttack,
        ScoreAttack = TimeAttack,
        Survival = TimeAttack,
        DirectHit = 1,
        LimitedMoves = 2,
        Puzzle,
        None
    }

    /// <summary>
    /// What finishes a level. None is the endless game, also read as LevelMoves and Score (levels
    /// won by points); WinOnPieceCount is a name older code reads (see WinCondition). The values
    /// from CollectColor on are numbers in challenge data and tile names.
    /// </summary>
    public enum WinConditions
    {
        None = 0,
        Endless = None,
        LevelMoves = None,
        Score = None,
        CollectColor = 2,
        CollectStars,
        CollectScore,
        CollectCombos,
        Cover,
        Final,
        MarkedExplosion,
        Inplace,
        RemoveLocks,
        WinOnPieceCount
    }

    /// <summary>What ends a game in failure.</summary>
    public enum LooseConditions { Standard, Moves, Lives, Time }

    /// <summary>Store items; the names are the product ids. Puzzle1 and puzzlepack1 are one pack.</summary>
    public enum InAppPurchaseType
    {
        ads,
        Planets_Pack1,
        Planets_Pack2,
        Planets_Pack4,
        CampaignMeadowPack,
        CampaignDesertPack,
        Puzzle1,
        length,
        puzzlepack1 = Puzzle1
    }

    /// <summary>Pattern cell values: PatternPoints21 is the cell that any block type fills.</summary>
    public enum BlockIndex { PatternPoints21 = -2 }

    public enum PatternType { Pattern, Puzzle }

    public enum MultiplierEffectType { Pattern, PatternImage, PatternImageNoRotation, PatternImagePump, BlockMultiplier, ExtraBlock }

    public enum ScoreEffectType { ComboScore }

    public enum MessageEffectType { NoMoreMoves, PickedStar, ScoreToMeter, HurryUpArrowDown, Careful }

    /// <summary>Particle system ids, in the order TeakGame registers them.</summary>
    public enum Particles
    {
        ExpOne, ExpTwo, BlockExpOne, BlockExpTwo, BlockExpThree, BlockIPOne, FireWorkOne, MeterOne, ProjectileTrail,
        SmokeRight, SmokeLeft, DissolveTop, DissolveBottom, DissolveLeft, DissolveRight, DissolveParticles, FinalSmoke
    }

    /// <summary>Particle system template names, one per Particles id.</summary>
    public enum ParticleSystemType
    {
        ExplosionSmoke, GoldSpark, BlockExplosionSmoke, BlockExplosionSparkle, BlockExplosionStars, BlockInPlaceStars, FireWork, MeterSparkle, ProjectileTrail,
        SmokeRight, SmokeLeft, BlockDissolveTop, BlockDissolveBottom, BlockDissolveLeft, BlockDissolveRight, BlockDissolveParticles, FinalSmoke
    }

    public enum ParticleEffectName { introSmokeLeft, introSmokeRight }

    public enum ParticleEffectType { introSmokeLeft, introSmokeRight }
}

namespace SharedClasses
{
    public enum BackgroundEnum
    {
        Background_GreenField = 0,
        Background_RedPlanet = 1,
        Background_YellowFlowers,
        Background_RedSand,
        Background_PurpHedge,
        Background_Turkoz,
        Background_GreenSwamp,
        Background_Random
    }

    /// <summary>One sound effect each; the value indexes AudioManagerBase's sound effects.</summary>
    public enum SoundName
    {
        Player_Hit, combo_multiplier, game_over, get_match, grab_tile, level_complete, lockedBlockDestroyed, pattern_2S,
        pattern_4S, pattern_BlockBomb, pattern_BlockPlus, pattern_BlockSquare, rocket_explode, scroll, slip_tile, time_count_beep
    }

    public enum SoundType { SFX }

    public enum AchievementType
    {
        Puzzled, MorePuzzled, JustEnough, MoreIsMore, Crosser, Survivor, Squared,
        GoldDiggerDirect, GoldDiggerLimited, GoldDiggerTime, IChallangeYou, Challenger
    }
}
