using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
///     Takes moves back. Save keeps the level as it is before each move (a stack, one step per
///     move); the level's undo button buys an undo with gold, and the server's answer
///     ("GoldData_undo_success") puts the last step back.
/// </summary>
public class UndoMove : MonoBehaviour
{
    public GameObject wndShopGold;

    // Where a card lies; it follows from its row and column and the level's pack and slot indexes.
    const int Field = 0;
    const int Pack = 1;
    const int Pile = 2;
    const int Backup = 3;
    const int BonusSlot = 4;

    Level m_level;
    List<UndoData> moves = new List<UndoData>();

    // While a card is parked in the magic backup slot: the pile top and the parked card's depth
    // and button, which DeferCardBack changes before it saves. still is false when a card was
    // moving then.
    bool still;
    int lastTop;
    int lastTopDepth;
    int lastBackupDepth;
    bool lastBackupButton;

    void OnEnable()
    {
        m_level = GetComponent<Level>();
        EventManager.StartListening("GoldData_undo_success", UndoPaid);
    }

    void OnDisable()
    {
        EventManager.StopListening("GoldData_undo_success", UndoPaid);
    }

    void Update()
    {
        Track();
    }

    /// <summary>
    ///     Called before each move (DeferCardBack: right after it).
    /// </summary>
    public void Save(int card, LocationCard location)
    {
        Level L = m_level;
        // A move made while the step before is still on its way (or, for DeferCardBack, was in
        // the last frame) joins that step: its snapshot, taken at rest, takes both back.
        if (moves.Count > 0 && (IsMoving() || (location == LocationCard.DeferCardBack && !still)))
        {
            Touch(moves[moves.Count - 1], card, location);
            return;
        }

        UndoData d = new UndoData();
        d.card = card;
        d.location = location;
        d.currentCard = L.currentCard;
        d.currentPackCard = L.currentPackCard;
        d.countPackCard = L.countPackCard;
        d.currentBonusCard = L.currentBonusCard;
        d.countBonusCard = L.countBonusCard;
        d.backupCard = L.backupCard;
        d.deferred = L.deferred;
        d.countMachete = L.countMachete;
        d.currentLiana = L.currentLiana;
        d.countBranch = L.countBranch;
        d.currentBranch = L.currentBranch;
        d.countChain = L.countChain;
        d.currentChain = L.currentChain;

        d.scoreBonus = L.scoreBonus;
        d.countPrizeCard = L.countPrizeCard;
        d.cardBlue = L.cardBlue;
        d.cardBlueCombo = L.cardBlueCombo;
        d.steps = L.Steps;
        d.maxCombo = L.maxCombo;
        d.comboBlue = L.comboBlue;
        d.isCombo = L.isCombo;
        d.score = L.Score;

        d.cards = new UndoData.CardState[L.cardsLevel.Length];
        for (int i = 0; i < d.cards.Length; i++)
            d.cards[i] = Capture(L.cardsLevel[i], L.level.cards[i]);
        d.bonusCards = new UndoData.CardState[L.bonusCardsLevel.Length];
        for (int i = 0; i < d.bonusCards.Length; i++)
            d.bonusCards[i] = Capture(L.bonusCardsLevel[i], null);

        Touch(d, card, location);

        if (location == LocationCard.DeferCardBack)
        {
            // The card has already come back on top of the pile: before, it lay in the slot
            // and the old top was still the top.
            d.backupCard = card;
            d.deferred = true;
            d.currentCard = lastTop;
            d.cards[card].collider = false;
            d.cards[card].depth = lastBackupDepth;
            d.cards[card].button = lastBackupButton;
            d.cards[lastTop].depth = lastTopDepth;
        }

        moves.Add(d);
    }

    public void Clear()
    {
        StopAllCoroutines();
        moves.Clear();
    }

    /// <summary>
    ///     The level's undo button: buys one undo with gold, or opens the gold shop.
    /// </summary>
    public void UndoLastMove()
    {
        // Nothing to take back, a card still moving or the level won: the tap does nothing.
        if (moves.Count == 0 || m_level.winnerFlag || IsMoving())
            return;

        SocialManager SM = SocialManager.Instance;
        // -1: an earlier gold request has not been answered yet.
        if (SM.gold < 0)
            return;

        if (SM.gold >= SM.undo_move_price)
            SM.GoldData("buy_undo_move");
        else
            GameManager.Instance.AddWindow(wndShopGold, true);
    }

    void UndoPaid()
    {
        StartCoroutine(TakeBack());
    }

    IEnumerator TakeBack()
    {
        // The answer may come while a card played since is still moving.
        while (IsMoving() && !m_level.winnerFlag)
            yield return null;

        if (moves.Count == 0 || m_level.winnerFlag)
            yield break;

        UndoData d = moves[moves.Count - 1];
        moves.RemoveAt(moves.Count - 1);
        Restore(d);
        GameObject.Find("[devtodev_initialize]").GetComponent<DevtodevSolitaire>().UndoTap();
    }

    void Restore(UndoData d)
    {
        Level L = m_level;
        ItemCard[] cards = L.level.cards;

        // Where each card lies now, before the level's indexes go back.
        int[] was = new int[d.cards.Length];
        for (int i = 0; i < was.Length; i++)
            was[i] = Place(cards[i], i, L.currentPackCard, L.deferred ? L.backupCard : -1);
        int[] wasBonus = new int[d.bonusCards.Length];
        for (int i = 0; i < wasBonus.Length; i++)
            wasBonus[i] = BonusPlace(i, L.currentBonusCard);

        // The move's coroutines (a chain link hidden later, a blue glint shown later) would spoil
        // the restored cards; OpenCard below starts the glints again.
        foreach (GameObject obj in L.cardsLevel)
            obj.GetComponent<Card>().StopAllCoroutines();

        // Each branch step up or down also put one particle more or less on the branch cards.
        int grown = d.currentBranch - L.currentBranch;
        for (int i = 0; i < d.cards.Length; i++)
        {
            if (d.cards[i].touched && IsBranch(d.cards[i].item.state))
            {
                ParticleSystem ps = L.cardsLevel[i].GetComponent<Card>().animBranchCard.GetComponent<ParticleSystem>();
                ps.maxParticles += grown;
                ps.emissionRate += grown;
            }
        }

        // Cards and jokers bought since (Booster) stay, after the restored ones.
        int added = cards.Length - d.cards.Length;
        int addedBonus = L.level.bonusCards.Length - d.bonusCards.Length;
        L.currentCard = d.currentCard;
        L.currentCardObj = L.cardsLevel[d.currentCard];
        L.currentPackCard = (d.currentPackCard == -1 && added > 0) ? d.cards.Length : d.currentPackCard;
        L.currentPackCardObj = (L.currentPackCard == -1) ? null : L.cardsLevel[L.currentPackCard];
        L.countPackCard = d.countPackCard + added;
        L.currentBonusCard = (d.currentBonusCard == -1 && addedBonus > 0) ? d.bonusCards.Length : d.currentBonusCard;
        L.currentBonusCardObj = (L.currentBonusCard == -1) ? null : L.bonusCardsLevel[L.currentBonusCard];
        L.countBonusCard = d.countBonusCard + addedBonus;
        L.backupCard = d.backupCard;
        // deferred says whether a card is parked.
        L.backupCardObj = d.deferred ? L.cardsLevel[d.backupCard] : null;
        L.deferred = d.deferred;
        L.countMachete = d.countMachete;
        L.currentLiana = d.currentLiana;
        L.countBranch = d.countBranch;
        L.currentBranch = d.currentBranch;
        L.countChain = d.countChain;
        L.currentChain = d.currentChain;
        L.CalculationScoreUndo(d);

        Transform content = GameObject.Find("Content").transform;
        for (int i = 0; i < d.cards.Length; i++)
        {
            UndoData.CardState c = d.cards[i];
            ItemCard item = cards[i];
            StateCard state = item.state;
            CopyItem(c.item, item);
            // An obstacle the move did not touch keeps its state: a booster may have removed it.
            if (!c.touched)
                item.state = state;

            int place = Place(item, i, L.currentPackCard, d.deferred ? d.backupCard : -1);
            if (place != was[i])
                Put(L.cardsLevel[i], i, item, place, c.scale, content);
            if ((c.touched && state != item.state) || IsStaged(item.state))
                ShowObstacle(i);
            if (item.isCardOnField && !L.cardsOnField.Contains(item))
                L.cardsOnField.Add(item);
        }
        for (int i = 0; i < d.bonusCards.Length; i++)
        {
            int place = BonusPlace(i, L.currentBonusCard);
            if (place != wasBonus[i])
            {
                GameObject obj = L.bonusCardsLevel[i];
                obj.transform.localPosition = (place == Pile) ? L.positionRightCards : L.positionBonusCards;
                obj.transform.localScale = d.bonusCards[i].scale;
            }
        }

        UnblockBoosters();
        L.ShowCountPackCards();
        L.ShowCountBonusCards();
        // The assist works its choice out again.
        L.isDeleteOldResult = true;
        // Starts again the blue glints of the open cards, then every card takes the look it had.
        L.currentCardObj.GetComponent<Card>().OpenCard();
        for (int i = 0; i < d.cards.Length; i++)
            Apply(L.cardsLevel[i], d.cards[i]);
        for (int i = 0; i < d.bonusCards.Length; i++)
            Apply(L.bonusCardsLevel[i], d.bonusCards[i]);
        Track();
    }

    // A card object's look as the snapshot has it.
    static UndoData.CardState Capture(GameObject obj, ItemCard item)
    {
        UndoData.CardState c = new UndoData.CardState();
        if (item != null)
        {
            c.item = new ItemCard();
            CopyItem(item, c.item);
        }
        c.name = obj.name;
        c.sprite = obj.GetComponent<UISprite>().spriteName;
        c.depth = obj.GetComponent<UISprite>().depth;
        c.scale = obj.transform.localScale;
        c.button = obj.GetComponent<UIButton>().enabled;
        Collider col = obj.GetComponent<Collider>();
        c.collider = (col == null) || col.enabled;
        GameObject blik = obj.GetComponent<Card>().blik;
        c.blik = blik.activeSelf;
        c.blikColor = blik.GetComponent<UI2DSprite>().color;
        return c;
    }

    static void Apply(GameObject obj, UndoData.CardState c)
    {
        obj.name = c.name;
        obj.GetComponent<UISprite>().spriteName = c.sprite;
        obj.GetComponent<UISprite>().depth = c.depth;
        obj.GetComponent<UIButton>().enabled = c.button;
        Collider col = obj.GetComponent<Collider>();
        if (col != null)
            col.enabled = c.collider;
        GameObject blik = obj.GetComponent<Card>().blik;
        blik.SetActive(c.blik);
        blik.GetComponent<UI2DSprite>().color = c.blikColor;
    }

    // ItemCard's own copy constructor leaves some fields out.
    static void CopyItem(ItemCard from, ItemCard to)
    {
        to.card = from.card;
        to.value = from.value;
        to.type = from.type;
        to.status = from.status;
        to.state = from.state;
        to.row = from.row;
        to.column = from.column;
        to.layer = from.layer;
        to.under = from.under;
        to.surprise = from.surprise;
        to.isOpen = from.isOpen;
        to.isCardOnField = from.isCardOnField;
        to.isNuisanceCards = from.isNuisanceCards;
    }

    // Pack cards are the tail of the array from currentPackCard on (Card.cs draws them by ++).
    static int Place(ItemCard item, int i, int packCard, int backupCard)
    {
        if (i == backupCard)
            return Backup;
        if (item.row != RowCard.None || item.column != ColumnCard.None)
            return Field;
        if (packCard != -1 && i >= packCard)
            return Pack;
        return Pile;
    }

    static int BonusPlace(int i, int bonusCard)
    {
        return (bonusCard == -1 || i < bonusCard) ? Pile : BonusSlot;
    }

    // Puts a card object back where it lies now: its grid cell (as Level.PutCard deals it), the
    // pack, the pile, or the magic backup slot (as MagicCardUsing.DeferCard parks it).
    void Put(GameObject obj, int i, ItemCard item, int place, Vector3 scale, Transform content)
    {
        Level L = m_level;
        Card card = obj.GetComponent<Card>();
        obj.transform.parent = (place == Backup) ? L.magicBackupCard.transform : content;
        switch (place)
        {
            case Field:
                obj.transform.localPosition = new Vector3((int)item.column * L.offsetXPutCards + L.startXPutCards, (int)item.row * -L.offsetYPutCards + L.startYPutCards, 0);
                obj.transform.localScale = Vector3.one;
                card.shadow.SetActive(true);
                card.shadow.GetComponent<UIWidget>().depth = item.layer * 2 - 1;
                // The drop marker that showed when the card left is put back as dealt.
                GameObject drop = GameObject.Find("drop_" + i);
                GameObject track = GameObject.Find("dropTrack_" + i);
                if (drop && drop.GetComponent<TweenScale>())
                {
                    drop.GetComponent<TweenScale>().ResetToBeginning();
                    drop.GetComponent<TweenScale>().enabled = false;
                    drop.transform.localScale = new Vector2(1f, 1f);
                }
                if (track)
                    track.GetComponent<UISprite>().alpha = L.dropTrack.GetComponent<UISprite>().alpha;
                break;
            case Pack:
                obj.transform.localPosition = L.positionPackCards;
                obj.transform.localScale = scale;
                break;
            case Pile:
                obj.transform.localPosition = L.positionRightCards;
                obj.transform.localScale = scale;
                break;
            case Backup:
                obj.transform.localPosition = Vector3.zero;
                break;
        }
    }

    // Shows card i's obstacle overlays for its state and the level's stage counters, as
    // Level.RunLevel sets them up.
    void ShowObstacle(int i)
    {
        Level L = m_level;
        Card c = L.cardsLevel[i].GetComponent<Card>();
        Card prefab = L.card.GetComponent<Card>();
        StateCard s = L.level.cards[i].state;
        int depth = L.level.cards[i].layer * 2 + 1;

        c.bandageCard.SetActive(s == StateCard.Bandage);
        c.keyCard.SetActive(s == StateCard.Key);
        c.keyCardGreen.SetActive(s == StateCard.KeyGreen);
        c.keyCardPink.SetActive(s == StateCard.KeyPink);
        c.keyCardYellow.SetActive(s == StateCard.KeyYellow);
        c.keyCardBlue.SetActive(s == StateCard.KeyBlue);
        c.macheteCard.SetActive(s == StateCard.Machete);

        // Card.cs destroys a lock a key opens, and the bandage animation once it has played: a
        // lock or bandage that comes back gets fresh ones from the card prefab.
        if (s == StateCard.Bandage)
            Remake(ref c.animBandageCard, prefab.animBandageCard, c.transform, depth, false);
        if (s == StateCard.Lock)
            Remake(ref c.lockCard, prefab.lockCard, c.transform, depth, true);
        if (s == StateCard.LockGreen)
            Remake(ref c.lockCardGreen, prefab.lockCardGreen, c.transform, depth, true);
        if (s == StateCard.LockPink)
            Remake(ref c.lockCardPink, prefab.lockCardPink, c.transform, depth, true);
        if (s == StateCard.LockYellow)
            Remake(ref c.lockCardYellow, prefab.lockCardYellow, c.transform, depth, true);
        if (s == StateCard.LockBlue)
            Remake(ref c.lockCardBlue, prefab.lockCardBlue, c.transform, depth, true);
        c.animLockCard.SetActive(false);
        c.animLockCardGreen.SetActive(false);
        c.animLockCardPink.SetActive(false);
        c.animLockCardYellow.SetActive(false);
        c.animLockCardBlue.SetActive(false);
        c.animLianaCard.SetActive(false);
        c.animBranchCard.SetActive(false);

        for (int j = 0; j < c.lianaCard.Length; j++)
            c.lianaCard[j].SetActive(s == StateCard.Liana && j == L.currentLiana - 1);
        for (int j = 0; j < c.branchCard.Length; j++)
            c.branchCard[j].SetActive(IsBranch(s) && j == L.currentBranch - 1);
        for (int j = 0; j < c.chainCard.Length; j++)
        {
            c.chainCard[j].SetActive(IsChain(s) && j == L.currentChain - 1);
            c.animChainCard[j].SetActive(false);
        }
    }

    static void Remake(ref GameObject overlay, GameObject template, Transform card, int depth, bool active)
    {
        // The old one may still wait for its delayed Destroy.
        if (overlay != null)
            Destroy(overlay);
        overlay = Instantiate(template);
        overlay.name = template.name;
        overlay.transform.parent = card;
        overlay.transform.localPosition = template.transform.localPosition;
        overlay.transform.localScale = template.transform.localScale;
        overlay.GetComponent<UIWidget>().depth = depth;
        overlay.SetActive(active);
    }

    // Marks the cards whose obstacle this move can change (the played card's own, the locks its
    // key opens, the lianas its machete cuts, the branch and chain stages), so that undo gives
    // those states back and keeps what a booster has removed since.
    void Touch(UndoData d, int card, LocationCard location)
    {
        ItemCard[] cards = m_level.level.cards;
        StateCard own = (location == LocationCard.Card) ? cards[card].state : StateCard.Normal;
        for (int i = 0; i < d.cards.Length; i++)
        {
            StateCard s = cards[i].state;
            bool staged = IsBranch(s) || IsChain(s);
            if (location == LocationCard.Card)
            {
                // A bandaged card only loses its bandage. KeyGreen..KeyBlue open
                // LockGreen..LockBlue, four members further on.
                if (i == card || (own != StateCard.Bandage && (staged
                    || (own == StateCard.Machete && s == StateCard.Liana)
                    || (own == StateCard.Key && s == StateCard.Lock)
                    || (own >= StateCard.KeyGreen && own <= StateCard.KeyBlue && s == own + 4))))
                    d.cards[i].touched = true;
            }
            else if (location == LocationCard.Pack && staged)
            {
                d.cards[i].touched = true;
            }
        }
    }

    // A booster greyed out because its obstacle was gone (Level.BlockBoster) comes back with it.
    void UnblockBoosters()
    {
        Level L = m_level;
        bool[] left = new bool[5];
        foreach (ItemCard item in L.level.cards)
        {
            StateCard s = item.state;
            left[0] |= s == StateCard.Bandage;
            left[1] |= s == StateCard.Lock || (s >= StateCard.KeyGreen && s <= StateCard.LockBlue);
            left[2] |= s == StateCard.Liana;
            left[3] |= IsBranch(s);
            left[4] |= IsChain(s);
        }
        GameObject[] boosters = { L.bandageBooster, L.lockBooster, L.lianaBooster, L.branchBooster, L.chainBooster };
        bool[] blocked = { L.bandageBoosterBlock, L.lockBoosterBlock, L.lianaBoosterBlock, L.branchBoosterBlock, L.chainBoosterBlock };
        for (int k = 0; k < boosters.Length; k++)
        {
            if (blocked[k] && left[k])
            {
                boosters[k].transform.Find("Blik").GetComponent<UI2DSprite>().alpha = 1;
                boosters[k].GetComponent<BoxCollider>().enabled = true;
            }
        }
        L.bandageBoosterBlock &= !left[0];
        L.lockBoosterBlock &= !left[1];
        L.lianaBoosterBlock &= !left[2];
        L.branchBoosterBlock &= !left[3];
        L.chainBoosterBlock &= !left[4];
        L.StateBoster();
    }

    // True while a card is on its way: a tween or a pack flip still running, or the cards kept
    // off by Level.BlockCards(true), which turns off the pack's (or bonus pile's) top card too
    // until the move's end runs Card.OpenCard.
    bool IsMoving()
    {
        Level L = m_level;
        GameObject top = (L.currentPackCardObj != null) ? L.currentPackCardObj : L.currentBonusCardObj;
        if (top != null && !top.GetComponent<UIButton>().enabled)
            return true;
        foreach (GameObject obj in L.cardsLevel)
            if (IsMoving(obj))
                return true;
        foreach (GameObject obj in L.bonusCardsLevel)
            if (IsMoving(obj))
                return true;
        return false;
    }

    static bool IsMoving(GameObject obj)
    {
        if (obj == null)
            return false;
        if (obj.GetComponent<Card>().rotateCard)
            return true;
        foreach (UITweener tween in obj.GetComponents<UITweener>())
            if (tween.enabled)
                return true;
        return false;
    }

    void Track()
    {
        Level L = m_level;
        still = L.deferred && L.currentCardObj != null && L.backupCardObj != null && !IsMoving();
        if (still)
        {
            lastTop = L.currentCard;
            lastTopDepth = L.currentCardObj.GetComponent<UIWidget>().depth;
            lastBackupDepth = L.backupCardObj.GetComponent<UIWidget>().depth;
            lastBackupButton = L.backupCardObj.GetComponent<UIButton>().enabled;
        }
    }

    static bool IsBranch(StateCard s)
    {
        return s >= StateCard.BranchUpLeft && s <= StateCard.BranchFull;
    }

    static bool IsChain(StateCard s)
    {
        return s >= StateCard.ChainLeft && s <= StateCard.ChainFull;
    }

    // States whose overlay depends on a stage counter.
    static bool IsStaged(StateCard s)
    {
        return s == StateCard.Liana || IsBranch(s) || IsChain(s);
    }
}
