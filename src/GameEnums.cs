/// <summary>
///     Goal of a level. The names are localization keys (the lose window shows them).
/// </summary>
public enum Target
{
    // Free every fay (take all prize cards).
    Target1,
    // Also reach the level's combo.
    Target2,
    // Also play the blue card.
    Target3,
    // Also play the blue card within the level's combo.
    Target4
}

/// <summary>
///     Reward of a level.
/// </summary>
public enum BountyLevel
{
    None
}

/// <summary>
///     Booster offered in the continue window.
/// </summary>
public enum TypeBooster
{
    CardsBooster,
    JokerBooster,
    BoosterPack2,
    BoosterPack3,
    BoosterPack4,
    BoosterPack5
}

/// <summary>
///     Kind of special offer. Normal is 0, so an ActionData made without a type is not a beginner
///     offer.
/// </summary>
public enum TypeAction
{
    Normal = 0,
    Beginner
}

/// <summary>
///     Social network the player signed in with.
/// </summary>
public enum Social
{
    Guest,
    Facebook
}

/// <summary>
///     Store the game is built for. None (0) lets the platform decide.
/// </summary>
public enum Store
{
    None = 0,
    GooglePlay,
    AppStore
}
