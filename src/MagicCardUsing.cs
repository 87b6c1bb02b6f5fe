/*
 * Applies the board effects of magic cards to the Level component on the same GameObject. Each
 * Init method fetches Level again and acts only when its `is_magic` flag (0 to 3) is set. The
 * effects are: a backup-slot layout, next-card sprites, turning field cards face up, and removing
 * obstacles through Booster. DeferCard toggles a card into and out of the backup slot. All state
 * lives on Level: stack positions, slots, current and backup card fields, and the `deferred` flag.
 */
using UnityEngine;

public class MagicCardUsing : MonoBehaviour {
    Level m_level;

    void OnEnable()
    {
        m_level = gameObject.GetComponent<Level>();
    }

    public void InitMagicBackupCard(bool repositionCards = false )
    {
        // Fetched again so that `m_level` is set even if this runs before OnEnable.
        m_level = gameObject.GetComponent<Level>();
        if (SocialManager.Instance.is_magic[0])
        {
            // With the backup slot shown, the three stacks shift left to make room. Bonus moves
            // from -248 to -307, pack from -2 to -105 and right from 248 to 105. The rotation card
            // moves from x 146.9 to 35.9.
            m_level.magicBackupCard.SetActive(true);

            m_level.positionBonusCards = new Vector2(-307, -670);
            m_level.positionPackCards = new Vector2(-105, -670);
            m_level.positionRightCards = new Vector2(105, -670);

            m_level.slotBonusCards.transform.localPosition = new Vector3(-298, 0, 0);
            m_level.slotPackCards.transform.localPosition = new Vector3(-96, 0, 0);
            m_level.slotRightCards.transform.localPosition = new Vector3(113, 0, 0);

            m_level.rotationCard.transform.localPosition = new Vector3(35.9f, -670, 0);

            // An active next-card marker follows the pack slot to its new x of -96.
            if (SocialManager.Instance.is_magic[1])
            {
                m_level.magicNextCard.transform.localPosition = m_level.slotPackCards.transform.localPosition;
            }
        }
        else
        {
            // These are the default coordinates, used when no backup card is active.
            m_level.positionBonusCards = new Vector2(-248, -670);
            m_level.positionPackCards = new Vector2(-2, -670);
            m_level.positionRightCards = new Vector2(248, -670);

            m_level.slotBonusCards.transform.localPosition = new Vector3(-238, 0, 0);
            m_level.slotPackCards.transform.localPosition = new Vector3(8, 0, 0);
            m_level.slotRightCards.transform.localPosition = new Vector3(258, 0, 0);

            m_level.rotationCard.transform.localPosition = new Vector3(146.9f, -670, 0);
        }

        // Stored positions are updated above, but cards already laid out only move when
        // `repositionCards` is true.
        if (repositionCards)
        {
            for (int i = 0; i < m_level.bonusCardsLevel.Length; i++)
            {
                GameObject card = m_level.bonusCardsLevel[i];

                // A bonus card at the current card's spot goes to the right stack and every other
                // bonus card goes to the bonus stack. Both sides of the comparison are still at
                // their old coordinates.
                if (card.transform.localPosition == m_level.currentCardObj.transform.localPosition)
                {
                    card.transform.localPosition = m_level.positionRightCards;
                }
                else
                {
                    card.transform.localPosition = m_level.positionBonusCards;
                }
            }

            for (int i = 0; i < m_level.cardsLevel.Length; i++)
            {
                GameObject card = m_level.cardsLevel[i];

                // Only cards at row 0, column 0 are moved to the pack or right stack; face-down
                // cards at other positions stay in place, while right-open cards move to the right
                // stack. A played field card keeps its CardBack status: only the pack's tail, from
                // currentPackCard on, goes to the pack.
                if (m_level.level.cards[i].status == StatusCard.CardBack)
                {
                    // Example: with `currentPackCard` 20, pack card 25 goes to the pack and pack
                    // card 15 to the right stack. With -1, every such card goes to the right
                    // stack.
                    if (m_level.level.cards[i].row == RowCard.None && m_level.level.cards[i].column == ColumnCard.None)
                        card.transform.localPosition = (m_level.currentPackCard != -1 && i >= m_level.currentPackCard) ? m_level.positionPackCards : m_level.positionRightCards;
                }
                else
                {
                    if (m_level.level.cards[i].status == StatusCard.RightOpen)
                        card.transform.localPosition = m_level.positionRightCards;
                    // обратная сторона положения карт первого слоя
                    if (m_level.level.cards[i].row == RowCard.None && m_level.level.cards[i].column == ColumnCard.None)
                        card.transform.localPosition = m_level.positionRightCards;
                }
            }
        }
    }

    public void InitMagicNextCard(bool inLevel = false)
    {
        m_level = gameObject.GetComponent<Level>();
        if (SocialManager.Instance.is_magic[1])
        {
            m_level.magicNextCard.SetActive(true);
            m_level.magicNextCard.transform.localPosition = m_level.slotPackCards.transform.localPosition;
            // When used mid-level, each face-down card without a row and column gets the sprite
            // named after its object plus "_".
            if (inLevel)
            {
                for (int i = 0; i < m_level.cardsLevel.Length; i++)
                {
                    GameObject card = m_level.cardsLevel[i];

                    if (m_level.level.cards[i].status == StatusCard.CardBack)
                        if (m_level.level.cards[i].row == RowCard.None && m_level.level.cards[i].column == ColumnCard.None)
                            card.GetComponent<UISprite>().spriteName = card.name + "_";
                }
            }
        }
    }

    public void InitMagicTurnCard()
    {
        m_level = gameObject.GetComponent<Level>();
        if (SocialManager.Instance.is_magic[2])
        {
            // `cardsLevel` and `level.cards` are indexed in parallel, one index per card.
            for (int i = 0; i < m_level.level.cards.Length; i++)
            {
                GameObject card = m_level.cardsLevel[i];

                if ((m_level.level.cards[i].row != RowCard.None && m_level.level.cards[i].column != ColumnCard.None) && (m_level.level.cards[i].status == StatusCard.CardBack))
                {
                    // Only face-down field cards (with both a row and a column) become Block here,
                    // each playing its turn effect.
                    m_level.level.cards[i].status = StatusCard.Block;
                    card.GetComponent<Card>().turnCardEffect.Play();
                }
            }

            // A second pass styles every Block card by type, including cards that were Block
            // before this call.
            for (int i = 0; i < m_level.level.cards.Length; i++)
            {
                GameObject card = m_level.cardsLevel[i];
                if (m_level.level.cards[i].status == StatusCard.Block)
                {
                    if (m_level.level.cards[i].type == TypeCard.Gold)
                    {
                        card.GetComponent<UISprite>().spriteName = m_level.level.cards[i].card.ToString() + "Gold";
                        // The glint depth is twice the layer. For example, layer 3 gives depth 6.
                        card.GetComponent<Card>().blik.GetComponent<UIWidget>().depth = m_level.level.cards[i].layer * 2;
                        card.GetComponent<Card>().blik.GetComponent<UI2DSprite>().color = new Color(0.8901961f, 0.7490196f, 0.6039216f, 0.72f);
                        card.GetComponent<Card>().blik.SetActive(true);
                    }
                    else if (m_level.level.cards[i].type == TypeCard.Blue)
                    {
                        card.GetComponent<UISprite>().spriteName = m_level.level.cards[i].card.ToString() + "Blue";
                        card.GetComponent<Card>().blik.GetComponent<UIWidget>().depth = m_level.level.cards[i].layer * 2;
                        card.GetComponent<Card>().blik.GetComponent<UI2DSprite>().color = new Color(0.7490196f, 0.9019608f, 0.9490196f, 0.72f);
                        // Blue cards show their glint through `DelayBlik` with 1.4 seconds, and
                        // `cardBlue` is reset to -1.
                        StartCoroutine(m_level.DelayBlik(card.GetComponent<Card>().blik, 1.4f));
                        m_level.cardBlue = -1;
                    }
                    else
                    {
                        card.GetComponent<UISprite>().spriteName = m_level.level.cards[i].card.ToString();
                    }
                    // Turned cards get their UIButton disabled.
                    card.GetComponent<UIButton>().enabled = false;
                }
            }
            m_level.cardsLevel[0].GetComponent<Card>().OpenCard();
        }
    }

    public void InitMagicFreeCard ()
    {
        m_level = gameObject.GetComponent<Level>();
        if (SocialManager.Instance.is_magic[3])
        {
            MakeCardsFree();
        }
    }

    /// <summary>
    /// Uses `m_level` without fetching it, so OnEnable or an Init call must have set it first.
    /// </summary>
    public void MakeCardsFree()
    {
        // использование бинта
        if (!m_level.bandageBoosterBlock)
            m_level.cardsBooster.GetComponent<Booster>().RemoveBandage(false);
        // использование висячего замка
        if (!m_level.lockBoosterBlock)
            m_level.cardsBooster.GetComponent<Booster>().RemoveLocks(false);
        // использование лианы
        if (!m_level.lianaBoosterBlock)
            m_level.cardsBooster.GetComponent<Booster>().RemoveLiana(false);
        // использование ветки
        if (!m_level.branchBoosterBlock)
            m_level.cardsBooster.GetComponent<Booster>().RemoveBranch(false);
        // использование цепи
        if (!m_level.chainBoosterBlock)
            m_level.cardsBooster.GetComponent<Booster>().RemoveChain(true);

        // The last card in `cardsLevel` has OpenCard called after the removals.
        m_level.cardsLevel[m_level.level.cards.Length - 1].GetComponent<Card>().OpenCard();
    }

    /// <summary>
    /// Each call toggles on `deferred`: the first moves the current card into the backup slot, the
    /// next brings it back as the current card. VerifyEndLevel runs on every call.
    /// </summary>
    public void DeferCard()
    {
        if (!m_level.deferred)
        {
            // With an empty pack nothing is deferred, and only VerifyEndLevel runs.
            if (m_level.countPackCard > 0)
            {
                // The undo entry is saved before any state changes, so it records the pack
                // position from before the deferral.
                GetComponent<UndoMove>().Save(m_level.currentPackCard, LocationCard.DeferCard);
                m_level.backupCard = m_level.currentCard;
                m_level.backupCardObj = m_level.currentCardObj;
                m_level.backupCardObj.transform.parent = m_level.magicBackupCard.transform;
                m_level.backupCardObj.transform.localPosition = Vector3.zero;
                // The parked card's collider is off while it sits in the backup slot, and is
                // turned back on when it returns.
                m_level.cardsLevel[m_level.backupCard].GetComponent<Collider>().enabled = false;
                m_level.currentPackCardObj.GetComponent<Card>().rotateCard = true;
                m_level.ResetSteps();

                m_level.BlockCards(true);

                m_level.currentCardObj.GetComponent<Card>().PlaySpecSound("cards", m_level.currentCard);
                m_level.deferred = true;
            }
        }
        else
        {
            // The outgoing current card drops to depth -1 and the returned card gets depth 1, so
            // the returned card draws on top.
            m_level.currentCardObj.GetComponent<UIWidget>().depth = -1;
            m_level.backupCardObj.transform.parent = GameObject.Find("Content").transform;
            m_level.backupCardObj.transform.localPosition = m_level.positionRightCards;
            m_level.cardsLevel[m_level.backupCard].GetComponent<Collider>().enabled = true;
            m_level.currentCard = m_level.backupCard;
            m_level.currentCardObj = m_level.backupCardObj;
            m_level.currentCardObj.GetComponent<UIButton>().enabled = false;
            m_level.currentCardObj.GetComponent<UIWidget>().depth = 1;
            m_level.currentCardObj.GetComponent<Card>().PlaySpecSound("cards", m_level.currentCard);

            // The backup fields are cleared so that the next call defers again.
            m_level.backupCard = -1;
            m_level.backupCardObj = null;
            m_level.deferred = false;
            // Saved after the swap, so the entry records the returned card's index.
            GetComponent<UndoMove>().Save(m_level.currentCard, LocationCard.DeferCardBack);
        }
        m_level.VerifyEndLevel();
    }
}
