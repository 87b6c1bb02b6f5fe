/*
 * Sells in-level boosters for gold and applies their effects to the level held by the Level
 * component on the LevelWindow object. The GameObject's own name picks the booster. Start shows
 * that booster's price, and OnClick checks the gold balance against it. If gold is enough, OnClick
 * runs one effect method and records the sale through GoldData, the level's analytics counters and
 * DevToDev; otherwise it opens the gold shop. The effect methods are public so other scripts can
 * reuse them; each acts only when SocialManager reports a connection, and each keeps the level's
 * parallel card arrays and on-screen card objects in step.
 */
using UnityEngine;

public class Booster : MonoBehaviour
{
    public GameObject wndShopGold;
    public GameObject card;  
    public UILabel priceLabel;
	
    /// <summary>
    /// Set in Start; the click handler and every effect method read the level through it, so they
    /// rely on Start having run on this object first.
    /// </summary>
    Level m_level;
    int gold;
    int booster_gold;
   

    void Start()
    {
        m_level = GameObject.Find("LevelWindow").GetComponent<Level>();
        int boosterGold = 0;
        // An object name with no case here leaves the label at 0, and a click on it then opens the
        // gold shop, because no clause of the purchase check matches.
        switch (name)
        {
            case "CardsBooster":
                boosterGold = SocialManager.Instance.BUY_BOOSTER_CARDS;
                break;
            case "JokerBooster":
                boosterGold = SocialManager.Instance.BUY_BOOSTER_JOKER;
                break;
            case "BandageBooster":
                boosterGold = SocialManager.Instance.BUY_BOOSTER_BANDAGE;
                break;
            case "LockBooster":
                boosterGold = SocialManager.Instance.BUY_BOOSTER_LOCK;
                break;
            case "LianaBooster":
                boosterGold = SocialManager.Instance.BUY_BOOSTER_LIANA;
                break;
			case "BranchBooster":
                boosterGold = SocialManager.Instance.BUY_BOOSTER_BRANCH;
                break;
			case "ChainBooster":
                boosterGold = SocialManager.Instance.BUY_BOOSTER_CHAIN;
                break;
        }
        priceLabel.text = boosterGold.ToString();
    }

    void OnClick()
    {     
        // A TutorialWindow object must exist in the scene. On a tutorial level the tutorial closes
        // on any click, whether or not the booster is affordable.
        TutorialActivate tutorial = GameObject.Find("TutorialWindow").GetComponent<TutorialActivate>();
        if (SocialManager.Instance.LevelTutorial(m_level.CurrentLevel))
        {
            tutorial.CloseTutorial();
        }

        // Each clause pairs one booster name with its own price, so the purchase path runs only
        // when the balance covers that particular booster.
        if ((name == "CardsBooster" && SocialManager.Instance.gold >= SocialManager.Instance.BUY_BOOSTER_CARDS) || (name == "JokerBooster" && SocialManager.Instance.gold >= SocialManager.Instance.BUY_BOOSTER_JOKER) ||
            (name == "BandageBooster" && SocialManager.Instance.gold >= SocialManager.Instance.BUY_BOOSTER_BANDAGE) || (name == "LockBooster" && SocialManager.Instance.gold >= SocialManager.Instance.BUY_BOOSTER_LOCK) ||
            (name == "LianaBooster" && SocialManager.Instance.gold >= SocialManager.Instance.BUY_BOOSTER_LIANA) || (name == "BranchBooster" && SocialManager.Instance.gold >= SocialManager.Instance.BUY_BOOSTER_BRANCH) ||
			(name == "ChainBooster" && SocialManager.Instance.gold >= SocialManager.Instance.BUY_BOOSTER_CHAIN))
        {
            // Each case applies the effect, calls GoldData with the booster's lot string, bumps
            // one analytics counter and reports one item bought at the booster's gold price.
            switch (name)
            {                
                case "CardsBooster":
                    AddCards(5);
                    SocialManager.Instance.GoldData("buy_booster_cards");                   
                    // additional_cards_5 counts five-card packs, not cards, so one purchase adds
                    // 1.
                    m_level.analytics.additional_cards_5++;
                    DevToDev.Analytics.InAppPurchase("5 additional cards", "Booster", 1, SocialManager.Instance.BUY_BOOSTER_CARDS, "Gold");
                    break;
                case "JokerBooster":
                    AddJokers(1);
                    SocialManager.Instance.GoldData("buy_booster_joker");                  
                    m_level.analytics.joker++;
                    DevToDev.Analytics.InAppPurchase("Joker", "Booster", 1, SocialManager.Instance.BUY_BOOSTER_JOKER, "Gold");
                    break;
                case "BandageBooster":
                    RemoveBandage();
                    SocialManager.Instance.GoldData("buy_booster_bandage");                  
                    m_level.analytics.ropes_remover++;
                    DevToDev.Analytics.InAppPurchase("Ropes remover", "Booster", 1, SocialManager.Instance.BUY_BOOSTER_BANDAGE, "Gold");
                    break;
                case "LockBooster":
                    RemoveLocks();
                    SocialManager.Instance.GoldData("buy_booster_lock");                  
                    m_level.analytics.key++;
                    DevToDev.Analytics.InAppPurchase("Key", "Booster", 1, SocialManager.Instance.BUY_BOOSTER_LOCK, "Gold");
                    break;
                case "LianaBooster":
                    RemoveLiana();
                    SocialManager.Instance.GoldData("buy_booster_liana");                  
                    m_level.analytics.vine_remover++;
                    DevToDev.Analytics.InAppPurchase("Vine remover", "Booster", 1, SocialManager.Instance.BUY_BOOSTER_LIANA, "Gold");
                    break;
                case "BranchBooster":
                    RemoveBranch();
                    SocialManager.Instance.GoldData("buy_booster_branch");                  
                    m_level.analytics.branch_remover++;
                    DevToDev.Analytics.InAppPurchase("Branch remover", "Booster", 1, SocialManager.Instance.BUY_BOOSTER_BRANCH, "Gold");
                    break;
			case "ChainBooster":
                    RemoveChain();
                    SocialManager.Instance.GoldData("buy_booster_chain");                  
                    m_level.analytics.chain_remover++;
                    DevToDev.Analytics.InAppPurchase("Chain remover", "Booster", 1, SocialManager.Instance.BUY_BOOSTER_CHAIN, "Gold");
                    break;
            }
        }
        else
        {
            GameManager.Instance.AddWindow(wndShopGold, true);
        }
    }

    /// <summary>
    /// Appends number face-down cards to the pack. level.cards holds the card data and cardsLevel
    /// the matching GameObjects, index for index, so both arrays grow by one together; lastCard is
    /// then valid in both, and numCard stores it on the spawned object.
    /// </summary>
    public void AddCards(int number)
    {
        if (SocialManager.Instance.IsConnection())
        {          
            for (int i = 0; i < number; i++)
            {
                System.Array.Resize<GameObject>(ref m_level.cardsLevel, m_level.cardsLevel.Length + 1);
                System.Array.Resize<ItemCard>(ref m_level.level.cards, m_level.level.cards.Length + 1);
                int lastCard = m_level.cardsLevel.Length - 1;
                m_level.level.cards[lastCard] = new ItemCard(m_level.level.cards);
                m_level.level.cards[lastCard].status = StatusCard.CardBack;
                GameObject cardPack = Instantiate(card);               
                cardPack.name = m_level.level.cards[lastCard].card.ToString(); 
                cardPack.GetComponent<Card>().numCard = lastCard;
                cardPack.GetComponent<UIButton>().enabled = true;
                // With is_magic[1] set, the card uses the sprite whose name has a trailing
                // underscore instead of the plain one.
                if (SocialManager.Instance.is_magic[1])
                {
                    cardPack.GetComponent<UISprite>().spriteName = cardPack.name + "_";  
                }
                // Each new card is drawn one depth step below the card before it. If that card's
                // depth is 0 or less, the depth restarts at Length + 100 - lastCard, which is
                // always 101 because Length is lastCard + 1 (30 cards: 30 + 100 - 29 = 101).
                // Reading index lastCard - 1 needs at least one existing card.
                if (m_level.cardsLevel[lastCard - 1].GetComponent<UIWidget>().depth <= 0)
                {
                    cardPack.GetComponent<UIWidget>().depth = m_level.cardsLevel.Length + 100 - lastCard;
                }
                else
                {
                    cardPack.GetComponent<UIWidget>().depth = m_level.cardsLevel[lastCard - 1].GetComponent<UIWidget>().depth - 1;
                }
                // Parented under Content with the pack's scale and position, so it stacks where
                // the pack is drawn.
                cardPack.transform.parent = GameObject.Find("Content").transform;
                cardPack.transform.localScale = new Vector2(1.3f, 1.3f);
                cardPack.transform.localPosition = m_level.positionPackCards;
                // Only the first card of this call can become the current pack card, and only when
                // there is none yet (-1).
                if (i == 0 && m_level.currentPackCard == -1)
                {
                    m_level.currentPackCard = lastCard;
                    m_level.currentPackCardObj = cardPack;
                }
                 // Stored after the depth step, so the next pass of the loop reads this card as
                 // its predecessor.
                 m_level.cardsLevel[lastCard] = cardPack;       
            }
            // The counter rises once by the whole amount after the loop, then the on-screen count
            // is refreshed.
            m_level.CountPackCard += number;
            m_level.ShowCountPackCards();           
        }
    }
    /// <summary>
    /// Appends number bonus cards, keeping level.bonusCards and bonusCardsLevel aligned index for
    /// index as AddCards does for the pack; every new object is flagged isBonusCard and uses the
    /// underscore sprite.
    /// </summary>
    public void AddJokers(int number)
    {
        if (SocialManager.Instance.IsConnection())
        {
           
            for (int i = 0; i < number; i++)
            {
                System.Array.Resize<GameObject>(ref m_level.bonusCardsLevel, m_level.bonusCardsLevel.Length + 1);
                System.Array.Resize<BonusCard>(ref m_level.level.bonusCards, m_level.level.bonusCards.Length + 1);
                int lastCard = m_level.bonusCardsLevel.Length - 1;
                m_level.level.bonusCards[lastCard] = new BonusCard();
                GameObject cardBon = Instantiate(card);
                cardBon.name = m_level.level.bonusCards[lastCard].card.ToString();
                cardBon.GetComponent<Card>().numCard = lastCard;
                cardBon.GetComponent<Card>().isBonusCard = true;
                cardBon.GetComponent<UISprite>().spriteName = m_level.level.bonusCards[lastCard].card.ToString() + "_";
                // With no current bonus card (-1), the depth is set to 101 without reading a
                // predecessor, which also covers an empty array where lastCard is 0. Otherwise the
                // same step-down rule as in AddCards applies.
                if (m_level.currentBonusCard == -1)
                    cardBon.GetComponent<UIWidget>().depth = m_level.bonusCardsLevel.Length + 100 - lastCard;
                else if (m_level.bonusCardsLevel[lastCard - 1].GetComponent<UIWidget>().depth <= 0)
                {
                    cardBon.GetComponent<UIWidget>().depth = m_level.bonusCardsLevel.Length + 100 - lastCard;
                }
                else
                {
                    cardBon.GetComponent<UIWidget>().depth = m_level.bonusCardsLevel[lastCard - 1].GetComponent<UIWidget>().depth - 1;
                }
                cardBon.transform.parent = GameObject.Find("Content").transform;
                cardBon.transform.localScale = new Vector2(1.3f, 1.3f);
                cardBon.transform.localPosition = m_level.positionBonusCards;
                // Set on the first pass when there is no current bonus card; later passes of the
                // same call then take the predecessor branch above.
                if (m_level.currentBonusCard == -1)
                {
                    m_level.currentBonusCard = lastCard;
                    m_level.currentBonusCardObj = cardBon;
                }
                m_level.bonusCardsLevel[lastCard] = cardBon;                  
            }
            // countBonusCard rises once by the whole amount, then the on-screen count is
            // refreshed.
            m_level.countBonusCard += number;           
            m_level.ShowCountBonusCards();
        }
    }
    /// <summary>
    /// Clears every bandaged card in one pass; with sound false only the sound is skipped, and the
    /// state reset and the BlockBoster call still run.
    /// </summary>
    public void RemoveBandage(bool sound = true)
    {
        if (SocialManager.Instance.IsConnection())
        {
            for (int i = 0; i < m_level.level.cards.Length; i++)
            {
                if (m_level.level.cards[i].state == StateCard.Bandage)
                {
                    // The removal animation is shown and destroyed 0.4 seconds later, while the
                    // bandage overlay is hidden at once; the card's button is re-enabled.
                    m_level.cardsLevel[i].GetComponent<Card>().animBandageCard.SetActive(true);
                    Destroy(m_level.cardsLevel[i].GetComponent<Card>().animBandageCard, 0.4f);
                    m_level.cardsLevel[i].GetComponent<Card>().bandageCard.SetActive(false);
                    m_level.level.cards[i].state = StateCard.Normal;
                    m_level.cardsLevel[i].GetComponent<UIButton>().enabled = true;
                }
            }
            if (sound)
            {
                // Played through the first card's Card component, as in the other removers, so at
                // least one card must exist whenever sound is true.
                m_level.cardsLevel[0].GetComponent<Card>().PlaySpecSound("bandage_сard", 0);
            }
            // Named, as MagicCardUsing.MakeCardsFree calls the removers on the cards booster.
            m_level.BlockBoster("BandageBooster");
        }
    }
    /// <summary>
    /// Removes every plain or coloured lock and key and returns each affected card to Normal.
    /// </summary>
    public void RemoveLocks(bool sound = true)
    {
        if (SocialManager.Instance.IsConnection())
        {
            for (int i = 0; i < m_level.level.cards.Length; i++)
            {
                // This relies on the StateCard order keeping every coloured lock and key between
                // KeyGreen and LockBlue.
                if (m_level.level.cards[i].state == StateCard.Lock || m_level.level.cards[i].state == StateCard.Key ||
                    (m_level.level.cards[i].state >= StateCard.KeyGreen && m_level.level.cards[i].state <= StateCard.LockBlue))
                {
                    // Lock states show their opening animation and destroy the lock sprite after
                    // 0.8 seconds; key states only hide the key sprite.
                    switch (m_level.level.cards[i].state)
                    {
                        case StateCard.Lock:
                            m_level.cardsLevel[i].GetComponent<Card>().animLockCard.SetActive(true);
                            Destroy(m_level.cardsLevel[i].GetComponent<Card>().lockCard, 0.8f);
                            break;
                        case StateCard.Key:
                            m_level.cardsLevel[i].GetComponent<Card>().keyCard.SetActive(false);
                            break;
                        case StateCard.LockBlue:
                            m_level.cardsLevel[i].GetComponent<Card>().animLockCardBlue.SetActive(true);
                            Destroy(m_level.cardsLevel[i].GetComponent<Card>().lockCardBlue, 0.8f);
                            break;
                        case StateCard.LockGreen:
                            m_level.cardsLevel[i].GetComponent<Card>().animLockCardGreen.SetActive(true);
                            Destroy(m_level.cardsLevel[i].GetComponent<Card>().lockCardGreen, 0.8f);
                            break;
                        case StateCard.LockPink:
                            m_level.cardsLevel[i].GetComponent<Card>().animLockCardPink.SetActive(true);
                            Destroy(m_level.cardsLevel[i].GetComponent<Card>().lockCardPink, 0.8f);
                            break;
                        case StateCard.LockYellow:
                            m_level.cardsLevel[i].GetComponent<Card>().animLockCardYellow.SetActive(true);
                            Destroy(m_level.cardsLevel[i].GetComponent<Card>().lockCardYellow, 0.8f);
                            break;
                        case StateCard.KeyBlue:
                            m_level.cardsLevel[i].GetComponent<Card>().keyCardBlue.SetActive(false);
                            break;
                        case StateCard.KeyGreen:
                            m_level.cardsLevel[i].GetComponent<Card>().keyCardGreen.SetActive(false);
                            break;
                        case StateCard.KeyPink:
                            m_level.cardsLevel[i].GetComponent<Card>().keyCardPink.SetActive(false);
                            break;
                        case StateCard.KeyYellow:
                            m_level.cardsLevel[i].GetComponent<Card>().keyCardYellow.SetActive(false);
                            break;
                    }
                    m_level.level.cards[i].state = StateCard.Normal;
                }
            }
            // OpenCard is called on the last card once all cards are cleared. The liana, branch
            // and chain removers do the same, but the bandage remover does not.
            m_level.cardsLevel[m_level.level.cards.Length - 1].GetComponent<Card>().OpenCard();
            if (sound)
            {
                m_level.cardsLevel[0].GetComponent<Card>().PlaySpecSound("key_card", 0);
            }
            m_level.BlockBoster("LockBooster");
        }
    }
    public void RemoveLiana(bool sound=true)
    {
        if (SocialManager.Instance.IsConnection())
        {
            for (int i = 0; i < m_level.level.cards.Length; i++)
            {
                // Liana and Machete cards both have the machete overlay and every liana sprite
                // hidden, but only Liana cards play the particle animation.
                if(m_level.level.cards[i].state == StateCard.Liana || m_level.level.cards[i].state == StateCard.Machete)
                {
                    m_level.cardsLevel[i].GetComponent<Card>().macheteCard.SetActive(false);
                    for (int j = 0; j < m_level.cardsLevel[i].GetComponent<Card>().lianaCard.Length; j++)
                    {
                        m_level.cardsLevel[i].GetComponent<Card>().lianaCard[j].SetActive(false);
                    }
                    if(m_level.level.cards[i].state == StateCard.Liana)
                    {
                        m_level.cardsLevel[i].GetComponent<Card>().animLianaCard.SetActive(true);
                        m_level.cardsLevel[i].GetComponent<Card>().animLianaCard.GetComponent<ParticleSystem>().Play(); 
                    }
                    m_level.level.cards[i].state = StateCard.Normal;
                }              
            }
            m_level.cardsLevel[m_level.level.cards.Length - 1].GetComponent<Card>().OpenCard();
            if (sound)
            {
                m_level.cardsLevel[0].GetComponent<Card>().PlaySpecSound("machete_card", 0);
            }
            m_level.BlockBoster("LianaBooster");
        }
    }
    public void RemoveBranch(bool sound=true)
    {
        if (SocialManager.Instance.IsConnection())
        {
            for (int i = 0; i < m_level.level.cards.Length; i++)
            {
                // Any state from BranchLeft1 to BranchRight3 counts as a branch, which relies on
                // the StateCard order keeping all branch states in that range.
                if (m_level.level.cards[i].state >= StateCard.BranchLeft1 && m_level.level.cards[i].state<= StateCard.BranchRight3)
                {
                    for (int j = 0; j < m_level.cardsLevel[i].GetComponent<Card>().branchCard.Length; j++)
                    {
                        m_level.cardsLevel[i].GetComponent<Card>().branchCard[j].SetActive(false);
                    } 
                    m_level.cardsLevel[i].GetComponent<Card>().animBranchCard.SetActive(true);
                    m_level.cardsLevel[i].GetComponent<Card>().animBranchCard.GetComponent<ParticleSystem>().Play();                   
                    m_level.level.cards[i].state = StateCard.Normal;                }
            }
            m_level.cardsLevel[m_level.level.cards.Length - 1].GetComponent<Card>().OpenCard();
            if (sound)
            {
                m_level.cardsLevel[0].GetComponent<Card>().PlaySpecSound("branch_card", 0);
            }
            m_level.BlockBoster("BranchBooster");
        }
    }
    public void RemoveChain(bool sound = true)
    {
        if (SocialManager.Instance.IsConnection())
        {
            for (int i = 0; i < m_level.level.cards.Length; i++)
            {
                // currentChain is used as a 1-based index: with currentChain 2, every chained card
                // uses the chain sprite and animation at index 1, so currentChain must be at least
                // 1 while any card is chained.
                if (m_level.level.cards[i].state >= StateCard.ChainTime && m_level.level.cards[i].state <= StateCard.ChainMove)
                {
                    m_level.cardsLevel[i].GetComponent<Card>().animChainCard[m_level.currentChain - 1].SetActive(true);
                    m_level.cardsLevel[i].GetComponent<Card>().animChainCard[m_level.currentChain - 1].GetComponent<UI2DSpriteAnimation>().ResetToBeginning();
                    m_level.cardsLevel[i].GetComponent<Card>().animChainCard[m_level.currentChain - 1].GetComponent<UI2DSpriteAnimation>().Play();
                    // HideChain runs as a coroutine on this Booster rather than on the card, so it
                    // stops if this object is disabled or destroyed before it finishes.
                    StartCoroutine(m_level.cardsLevel[i].GetComponent<Card>().HideChain(m_level.cardsLevel[i].GetComponent<Card>().chainCard[m_level.currentChain - 1], m_level.cardsLevel[i].GetComponent<Card>().animChainCard[m_level.currentChain - 1], 0.7f));
                    m_level.level.cards[i].state = StateCard.Normal;
                }
            }
            m_level.cardsLevel[m_level.level.cards.Length - 1].GetComponent<Card>().OpenCard();
            if (sound)
            {
                m_level.cardsLevel[0].GetComponent<Card>().PlaySpecSound("chain_card", 0);
            }
            m_level.BlockBoster("ChainBooster");
        }
    }
}
