/// <summary>
///     Card faces. 0..12 are the thirteen ranks in cyclic order, so two ranks are neighbours when
///     their values differ by 1 or 12 (the ace wraps round to the two). 13..25 repeat the ranks in
///     the second colour, and Level folds them back by 13. The joker is last, so that the fold
///     gives it 13. The names are also sprite, texture and object names.
/// </summary>
public enum NameCard
{
    Card2Red,
    Card3Red,
    Card4Red,
    Card5Red,
    Card6Red,
    Card7Red,
    Card8Red,
    Card9Red,
    Card10Red,
    CardJackRed,
    CardQueenRed,
    CardKingRed,
    CardAceRed,
    Card2Black,
    Card3Black,
    Card4Black,
    Card5Black,
    Card6Black,
    Card7Black,
    Card8Black,
    Card9Black,
    Card10Black,
    CardJackBlack,
    CardQueenBlack,
    CardKingBlack,
    CardAceBlack,
    CardJoker
}

/// <summary>
///     Card kind. Gold and blue cards are goals of the level.
/// </summary>
public enum TypeCard
{
    Normal,
    Gold,
    Blue
}

/// <summary>
///     How a card lies at the start. CardBack is also the name of the back sprite.
/// </summary>
public enum StatusCard
{
    Normal,
    CardBack,
    Block,
    RightOpen
}

/// <summary>
///     Obstacle on a card. Level, Card and Booster test ranges of this enum, so the order matters:
///     the coloured keys and locks run from KeyGreen to LockBlue, the branch stages from
///     BranchUpLeft (14, stage 1) to BranchFull (21, stage 8) and the chain stages from ChainLeft
///     (22, stage 1) to ChainFull (24, stage 3). Card.cs and Booster.cs name the ends of the
///     branch and chain ranges differently; those names are aliases of the same values.
/// </summary>
public enum StateCard
{
    Normal = 0,
    Bandage = 1,
    Key = 2,
    Lock = 3,
    Machete = 4,
    Liana = 5,
    KeyGreen = 6,
    KeyPink = 7,
    KeyYellow = 8,
    KeyBlue = 9,
    LockGreen = 10,
    LockPink = 11,
    LockYellow = 12,
    LockBlue = 13,
    BranchUpLeft = 14,
    BranchUp = 15,
    BranchUpRight = 16,
    BranchRight = 17,
    BranchDownRight = 18,
    BranchDown = 19,
    BranchDownLeft = 20,
    BranchFull = 21,
    ChainLeft = 22,
    ChainRight = 23,
    ChainFull = 24,

    // Names used by Card.cs for the ends of the branch and chain ranges.
    Branch_Add1 = BranchUpLeft,
    Branch_Sub1 = BranchFull,
    Chain_3 = ChainLeft,
    Chain_5 = ChainFull,

    // Names used by Booster.cs for the same range ends.
    BranchLeft1 = BranchUpLeft,
    BranchRight3 = BranchFull,
    ChainTime = ChainLeft,
    ChainMove = ChainFull
}

/// <summary>
///     Grid row of a field card (y = row * -42 + 545). None (0) marks a card off the field: in the
///     pack or on the pile. The last member is the last row of the grid.
/// </summary>
public enum RowCard
{
    None = 0,
    First = 1,
    Second,
    Third,
    Fourth,
    Fifth,
    Sixth,
    Seventh,
    Eighth,
    Ninth,
    Tenth,
    Eleventh,
    Twelfth
}

/// <summary>
///     Grid column of a field card (x = column * 29 + 135). None (0) marks a card off the field.
///     The last member is the last column of the grid.
/// </summary>
public enum ColumnCard
{
    None = 0,
    First = 1,
    Second,
    Third,
    Fourth,
    Fifth,
    Sixth,
    Seventh,
    Eighth,
    Ninth,
    Tenth,
    Eleventh,
    Twelfth,
    Thirteenth,
    Fourteenth,
    Fifteenth,
    Sixteenth,
    Seventeenth,
    Eighteenth,
    Nineteenth,
    Twentieth
}

/// <summary>
///     What lies under a field card: a drop marker, or a fay that makes the card a prize card.
/// </summary>
public enum UnderCard
{
    None,
    Drop,
    GreenFay,
    BlueFay,
    RedFay
}

/// <summary>
///     Surprise put on a field card by CardsSurprise: Mix shuffles the field, Steal takes cards.
/// </summary>
public enum SurpriseCard
{
    None,
    Mix,
    Steal
}

/// <summary>
///     Where a card was taken from, for undo.
/// </summary>
public enum LocationCard
{
    BonusCard,
    Pack,
    Card,
    DeferCard,
    DeferCardBack
}
