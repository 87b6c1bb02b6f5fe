/*
 * Runs the moves of a single card in a solitaire-style level. A tap goes to the cheat shortcut or
 * to OnClickCard, which picks one of three paths. A bonus card tweens to the right-hand stack. The
 * top pack card is flipped by Update through the level's shared rotation mesh. A field card must
 * match the current card's value; it then strips obstacle states and tweens away, or, if bandaged,
 * only loses the bandage while the next pack card is flipped. Each path ends in a Finished handler
 * that moves currentCard and the pack or bonus index, then calls OpenCard and VerifyEndLevel. All
 * state lives in the shared Level object, which every card reads and writes.
 */
using System;
using UnityEngine;
using System.Collections;

/// <summary>
/// Attached to the card objects held in Level.cardsLevel; other cards' instances are reached
/// through GetComponent&lt;Card&gt; on that array.
/// </summary>
public class Card : MonoBehaviour
{
    /// <summary>
    /// Index into level.cards and cardsLevel for a field or pack card, but into level.bonusCards
    /// for a bonus card; which of the two applies depends on isBonusCard.
    /// </summary>
    [HideInInspector]
    public int numCard = 0;              // номер карты в массиве
    /// <summary>
    /// Selects the bonus path in OnClickCard, the only path that skips the value match and every
    /// obstacle update.
    /// </summary>
    [HideInInspector]
    public bool isBonusCard = false;     // карта бонуса?
    /// <summary>
    /// Both shadow and blik are switched off in FinishedMoveCard once the card lands on the
    /// right-hand stack.
    /// </summary>
    public GameObject shadow;
    public GameObject blik;              // блик карты
    /// <summary>
    /// Hidden when a bandaged card is matched; the paired animation object is shown and destroyed
    /// 0.4 s later.
    /// </summary>
    public GameObject bandageCard;       // бинт
    public GameObject keyCard;           // ключ
    public GameObject lockCard;          // замок
    public GameObject macheteCard;       // мачете
    /// <summary>
    /// One object per liana strength; the visible one is at index currentLiana - 1, so strength 3
    /// shows element 2.
    /// </summary>
    public GameObject[] lianaCard;       // лиана
    public GameObject keyCardGreen;      // ключ зелёный
    public GameObject keyCardPink;       // ключ розовый
    public GameObject keyCardYellow;     // ключ жёлтый
    public GameObject keyCardBlue;       // ключ синий
    public GameObject lockCardGreen;     // замок зелёный
    public GameObject lockCardPink;      // замок розовый
    public GameObject lockCardYellow;    // замок жёлтый
    public GameObject lockCardBlue;      // замок синий
    /// <summary>
    /// The shown element is currentBranch - 1; a pack draw moves it up one step and a field match
    /// moves it down one.
    /// </summary>
    public GameObject[] branchCard;      // ветка из карт
    /// <summary>
    /// The shown element is currentChain - 1; a pack draw resets it to beginChain - 1 and a field
    /// match lowers it by one.
    /// </summary>
    public GameObject[] chainCard;       // цепочка
    public GameObject animBandageCard;   // анимация бинта
    public GameObject animLianaCard;     // анимация лианы
    /// <summary>
    /// Shown when a plain key is collected, while lockCard is destroyed 0.8 s later; the coloured
    /// variants below pair with their locks the same way.
    /// </summary>
    public GameObject animLockCard;      // анимация замка
    public GameObject animLockCardGreen; // анимация зелёного замка
    public GameObject animLockCardPink;  // анимация розового замка
    public GameObject animLockCardYellow;// анимация жёлтого замка
    public GameObject animLockCardBlue;  // анимация синего замка
    public GameObject animBranchCard;    // анимация ветки
    /// <summary>
    /// Parallel to chainCard: the break animation for level n is at index n - 1, and HideChain
    /// hides it together with that level.
    /// </summary>
    public GameObject[] animChainCard;   // анимация цепочки
    public ParticleSystem turnCardEffect;   // анимация переворачивания карточки

    // ссылки на классы
    private Level m_level; // класс уровня

    /// <summary>
    /// Polled by Update on every frame; while true, this card drives the shared rotation mesh, and
    /// Update clears it when the turn reaches zero.
    /// </summary>
    [HideInInspector]
    public bool rotateCard = false;      // для уточнения можно ли вращать карточку
    /// <summary>
    /// Set only together with rotateCard on the bandage path, so that the end of the flip runs
    /// FinishedFlipAfterBandage and not FinishedFlipPackCard.
    /// </summary>
    private bool rotateBandageCard = false;    // перелистывание карты при наличии бинта (для избежания ошибок)
    /// <summary>
    /// Used by OnClickCard to close a tutorial step that is set to close on a card tap.
    /// </summary>
    private TutorialActivate tutorial;  // подсветка элементов

    /// <summary>
    /// Короткая ссылка на экземпляр GameManager
    /// </summary>
    private GameManager GM
    {
        // Read only by the steal surprise to get levelsInPack; each access goes to the singleton
        // again.
        get { return GameManager.Instance; }
    }

    /// <summary>
    /// Поиск главных скриптов
    /// </summary>
    void Awake ()
	{
	    // Both objects are looked up by name once, as the card is made: a card a booster has just
	    // added may run OpenCard at once. If either window is missing or renamed, the first tap
	    // throws a null reference.
	    m_level = GameObject.Find("LevelWindow").GetComponent<Level>();         // инициализация переменной класса
	    tutorial = GameObject.Find("TutorialWindow").GetComponent<TutorialActivate>();
    }

    /// <summary>
    /// Алгоритм срабатывает при клике на карту
    /// </summary>
    private void OnClick()
    {
        // если включен чит для открытия карточек
        if (m_level.isCheatActive && gameObject == m_level.currentPackCardObj && m_level.cardsLevel.Length - m_level.currentPackCard - m_level.CountCards <= 1 && m_level.CountPackCard > 0)
        {
            // The cheat hands the tap to SelectOpenCards and skips OnClickCard. It fires only on
            // the top pack card when cardsLevel.Length - currentPackCard - CountCards is at most 1
            // (for example 40 - 28 - 11 = 1) and CountPackCard is above zero.
            m_level.SelectOpenCards();
        }
        else
        {
            // Every other tap, including every tap while the cheat is off, takes the normal move
            // path.
            OnClickCard();
        }
    }

    /// <summary>
    /// Алгоритм перетаскивания карт влево
    /// </summary>
    public void OnClickCard()
    {
        // закрытие обучения, если оно закрывается по нажатию на карту
        if (SocialManager.Instance.LevelTutorial(m_level.CurrentLevel) & tutorial.ClosingByCard(m_level.CurrentLevel) & !(m_level.CurrentLevel == SocialManager.Instance.tutorialLevel) & tutorial.typeObject == TutorialActivate.ETypeObject.card)
        {
            // All four tests are evaluated and all must hold: the level has a tutorial, it closes
            // by card, the level is not SocialManager's tutorialLevel, and the highlighted object
            // is a card. The tutorial closes even if the button check below then rejects the tap.
            tutorial.CloseTutorial();
        }
        // A disabled UIButton makes the tap do nothing. Buttons go off when a card lands, and they
        // come back through OpenCard or through the key, liana, branch and chain handlers below.
        if (GetComponent<UIButton>().enabled)
        {
            // On every path, undo data is recorded before any state is changed.
            if (isBonusCard)
            {
                // сохранение команды для возможной отмены
                m_level.GetComponent<UndoMove>().Save(numCard, LocationCard.BonusCard);
                
                // Depth 1000 keeps the flying bonus card above field cards, which use 100 while
                // moving and 0 at rest.
                GetComponent<UIWidget>().depth = 1000;               // слой карточки
                // BlockCards gets true here and on the pack path, but false on the field path; the
                // Finished handler reached at the end calls OpenCard, which re-enables buttons.
                m_level.BlockCards(true);
                // The bonus card flies to positionRightCards over speedCollectingCards, the same
                // target and duration the field path uses.
                TweenPosition tweenPosition = TweenPosition.Begin(this.gameObject, m_level.speedCollectingCards, new Vector3(m_level.positionRightCards.x, m_level.positionRightCards.y, 0));
                // The final true makes the callback one-shot, so FinishedMoveBonusCard runs once per
                // tween.
                EventDelegate.Add(tweenPosition.onFinished, FinishedMoveBonusCard, true);
                // звук перетаскивания карты
                PlaySpecSound("cards", m_level.currentCard);
            }
            else 
            {
                // A card whose row and column are both None has no field slot and is treated as
                // the top of the pack; any other card is a field card and must match the current
                // card.
                RowCard row = m_level.level.cards[numCard].row;
                ColumnCard column = m_level.level.cards[numCard].column;
                int value = m_level.level.cards[numCard].value;
                // Match rule applied below: the values must differ by 1 or 12 in either direction,
                // or either card must have value 13. For example, 5 on 4 gives 1 and matches,
                // while 5 on 7 gives -2 and fails unless one of them is 13.
                int curValue = m_level.level.cards[m_level.currentCard].value;
                // если выбранная карточка является верхняя из колоды
                if (row == RowCard.None && column == ColumnCard.None)
                {
                    // сохранение команды для возможной отмены
                    m_level.GetComponent<UndoMove>().Save(numCard, LocationCard.Pack);

                    // для ветки
                    if (m_level.countBranch != 0)
                    {
                        // Each pack draw regrows the branch one step, up to beginBranch. With
                        // beginBranch 3 and currentBranch 2, nextBranch 3 passes, so every branch
                        // card switches from element 1 to element 2 and its particle limits rise
                        // by one. At currentBranch 3, nothing changes.
                        int curBranch = m_level.currentBranch;
                        int nextBranch = m_level.currentBranch + 1;
                        if (nextBranch <= m_level.beginBranch)
                        {
                            for (int i = 0; i < m_level.level.cards.Length; i++)
                            {
                                // Branch states are a range of the enum from Branch_Add1 to
                                // Branch_Sub1, so every state declared between them counts as a
                                // branch; the chain tests use Chain_3 to Chain_5 the same way.
                                if (m_level.level.cards[i].state >= StateCard.Branch_Add1 && m_level.level.cards[i].state <= StateCard.Branch_Sub1)
                                {
                                    m_level.cardsLevel[i].GetComponent<Card>().branchCard[curBranch - 1].SetActive(false);
                                    m_level.cardsLevel[i].GetComponent<Card>().branchCard[nextBranch - 1].SetActive(true);
                                    // These mirror the decrements a field match makes, so a draw
                                    // followed by a match leaves both particle values as they
                                    // were.
                                    m_level.cardsLevel[i].GetComponent<Card>().animBranchCard.GetComponent<ParticleSystem>().maxParticles++;
                                    m_level.cardsLevel[i].GetComponent<Card>().animBranchCard.GetComponent<ParticleSystem>().emissionRate++;
                                }
                            }
                            // countBranch rises with currentBranch, which keeps it non-zero for
                            // the field-match block.
                            m_level.countBranch++;
                            m_level.currentBranch = nextBranch;
                        }
                    }
                    // для цепочки
                    if (m_level.countChain != 0)
                    {
                        // A pack draw restores the chain in one step to beginChain, not by one
                        // level. With currentChain 1 and beginChain 3, every chained card hides
                        // element 0 and shows element 2, and both counters become 3.
                        int curChain = m_level.currentChain;
                        int nextChain = m_level.beginChain;
                        if (nextChain != curChain)
                        {
                            for (int i = 0; i < m_level.level.cards.Length; i++)
                            {
                                if (m_level.level.cards[i].state >= StateCard.Chain_3 && m_level.level.cards[i].state <= StateCard.Chain_5)
                                {
                                    m_level.cardsLevel[i].GetComponent<Card>().chainCard[curChain - 1].SetActive(false);
                                    m_level.cardsLevel[i].GetComponent<Card>().chainCard[nextChain - 1].SetActive(true);
                                }
                            }
                            m_level.countChain = nextChain;
                            m_level.currentChain = nextChain;
                        }
                    }

                    // Depth 100 on this card and -1 on the old current card let the drawn card lie
                    // over it; FinishedFlipPackCard later sets it to 0.
                    GetComponent<UIWidget>().depth = 100;               // слой карточки
                    m_level.currentCardObj.GetComponent<UIWidget>().depth = -1; // для возможности расположения карты на нижней
                    m_level.ResetSteps();
                    m_level.BlockCards(true);
                    // The pack card does not tween. It is flipped in Update through the shared
                    // rotation mesh, and the bookkeeping is done in FinishedFlipPackCard.
                    rotateCard = true;
                    // звук перетаскивания карты
                    PlaySpecSound("cards", m_level.currentCard);
                } // сравнение верхних карт поля со следующей на колоде
                else if (value - curValue == 1 || value - curValue == -1 || value - curValue == 12 || value - curValue == -12 || value == 13 || curValue == 13)
                {
                    // сохранение команды для возможной отмены
                    m_level.GetComponent<UndoMove>().Save(numCard, LocationCard.Card);

                    // если карта с бинтом, то удаляем иконку бинта
                    if (m_level.level.cards[numCard].state == StateCard.Bandage) // бинт
                    {
                        // Bandage path: the card loses only its bandage and stays on the field
                        // with state Normal. It is not tweened, scored or cleared of other
                        // obstacles, and the next pack card is flipped instead.
                        GetComponent<Card>().animBandageCard.SetActive(true);
                        Destroy(GetComponent<Card>().animBandageCard, 0.4f);
                        GetComponent<Card>().bandageCard.SetActive(false);
                        m_level.level.cards[numCard].state = StateCard.Normal;
                        m_level.BlockBoster("BandageBooster");
                        m_level.ResetSteps();
                        // если бинт не последняя карта
                        if (m_level.currentPackCard != -1)
                        {
                            // The flip runs only while the pack still has a top card. rotateCard
                            // together with rotateBandageCard makes Update flip currentPackCardObj
                            // and then call FinishedFlipAfterBandage.
                            m_level.BlockCards(true);
                            rotateCard = true;
                            rotateBandageCard = true;
                            // звук перетаскивания карты
                            PlaySpecSound("bandage_сard", m_level.currentCard);
                        }
                        else
                        {
                            // With the pack exhausted (currentPackCard is -1) there is nothing to
                            // flip, so the end-of-level check runs at once and OpenCard is not
                            // called.
                            m_level.VerifyEndLevel();                           
                        }

                    }
                    else // для всех остальных карт уничтожаем иконку состояния
                    {
                        // Only the obstacle this card carries is handled here; the branch and
                        // chain updates after the switch run on every non-bandage field match,
                        // whatever this card's state.
                        switch (m_level.level.cards[numCard].state)
                        {
                            // если карта с ключом, то удаляем иконку ключа и освобождаем карты с замками
                            case StateCard.Key:
                                // A plain key hides its own icon and then frees every card in the
                                // plain Lock state; the four coloured cases below repeat this with
                                // their own icons, lock states and animations.
                                GetComponent<Card>().keyCard.SetActive(false);
                                m_level.level.cards[numCard].state = StateCard.Normal;
                                // звук замка
                                PlaySpecSound("key_card", m_level.currentCard);
                                // Freed cards get state Normal and their button enabled straight
                                // away, while the lock object is destroyed after 0.8 s as its
                                // animation plays.
                                for (int i = 0; i < m_level.level.cards.Length; i++)
                                {
                                    if (m_level.level.cards[i].state == StateCard.Lock)
                                    {
                                        m_level.cardsLevel[i].GetComponent<Card>().animLockCard.SetActive(true);
                                        Destroy(m_level.cardsLevel[i].GetComponent<Card>().lockCard, 0.8f);
                                        m_level.level.cards[i].state = StateCard.Normal;
                                        m_level.cardsLevel[i].GetComponent<UIButton>().enabled = true;
                                    }
                                }
                                m_level.BlockBoster("LockBooster");
                                break;

                            case StateCard.KeyGreen:
                                GetComponent<Card>().keyCardGreen.SetActive(false);
                                m_level.level.cards[numCard].state = StateCard.Normal;
                                PlaySpecSound("key_card", m_level.currentCard);
                                for (int i = 0; i < m_level.level.cards.Length; i++)
                                {
                                    if (m_level.level.cards[i].state == StateCard.LockGreen)
                                    {
                                        m_level.cardsLevel[i].GetComponent<Card>().animLockCardGreen.SetActive(true);
                                        Destroy(m_level.cardsLevel[i].GetComponent<Card>().lockCardGreen, 0.8f);
                                        m_level.level.cards[i].state = StateCard.Normal;
                                        m_level.cardsLevel[i].GetComponent<UIButton>().enabled = true;
                                    }
                                }
                                m_level.BlockBoster("LockBooster");
                                break;

                            case StateCard.KeyPink:
                                GetComponent<Card>().keyCardPink.SetActive(false);
                                m_level.level.cards[numCard].state = StateCard.Normal;
                                PlaySpecSound("key_card", m_level.currentCard);
                                for (int i = 0; i < m_level.level.cards.Length; i++)
                                {
                                    if (m_level.level.cards[i].state == StateCard.LockPink)
                                    {
                                        m_level.cardsLevel[i].GetComponent<Card>().animLockCardPink.SetActive(true);
                                        Destroy(m_level.cardsLevel[i].GetComponent<Card>().lockCardPink, 0.8f);
                                        m_level.level.cards[i].state = StateCard.Normal;
                                        m_level.cardsLevel[i].GetComponent<UIButton>().enabled = true;
                                    }
                                }
                                m_level.BlockBoster("LockBooster");
                                break;

                            case StateCard.KeyYellow:
                                GetComponent<Card>().keyCardYellow.SetActive(false);
                                m_level.level.cards[numCard].state = StateCard.Normal;
                                PlaySpecSound("key_card", m_level.currentCard);
                                for (int i = 0; i < m_level.level.cards.Length; i++)
                                {
                                    if (m_level.level.cards[i].state == StateCard.LockYellow)
                                    {
                                        m_level.cardsLevel[i].GetComponent<Card>().animLockCardYellow.SetActive(true);
                                        Destroy(m_level.cardsLevel[i].GetComponent<Card>().lockCardYellow, 0.8f);
                                        m_level.level.cards[i].state = StateCard.Normal;
                                        m_level.cardsLevel[i].GetComponent<UIButton>().enabled = true;
                                    }
                                }
                                m_level.BlockBoster("LockBooster");
                                break;

                            case StateCard.KeyBlue:
                                GetComponent<Card>().keyCardBlue.SetActive(false);
                                m_level.level.cards[numCard].state = StateCard.Normal;
                                PlaySpecSound("key_card", m_level.currentCard);
                                for (int i = 0; i < m_level.level.cards.Length; i++)
                                {
                                    if (m_level.level.cards[i].state == StateCard.LockBlue)
                                    {
                                        m_level.cardsLevel[i].GetComponent<Card>().animLockCardBlue.SetActive(true);
                                        Destroy(m_level.cardsLevel[i].GetComponent<Card>().lockCardBlue, 0.8f);
                                        m_level.level.cards[i].state = StateCard.Normal;
                                        m_level.cardsLevel[i].GetComponent<UIButton>().enabled = true;
                                    }
                                }
                                m_level.BlockBoster("LockBooster");
                                break;

                            // если карта с мачете, то удаляем иконку мачете и освобождаем карты с лианой
                            case StateCard.Machete:
                                // With countMachete already zero, the machete icon and state stay
                                // as they are and nothing else happens.
                                if (m_level.countMachete != 0)
                                {
                                    GetComponent<Card>().macheteCard.SetActive(false);
                                    m_level.level.cards[numCard].state = StateCard.Normal;
                                    int curLiana = m_level.currentLiana;
                                    // Each machete cuts a share of the remaining liana by integer
                                    // division. With currentLiana 4 and countMachete 2, the next
                                    // level is 4 - 4/2 = 2; with countMachete 1 it is always
                                    // currentLiana - currentLiana = 0, which frees the cards. With
                                    // 3 and 2 it gives 3 - 1 = 2.
                                    int nextLiana = m_level.currentLiana - (m_level.currentLiana / m_level.countMachete);
                                    PlaySpecSound("machete_card", m_level.currentCard);
                                    for (int i = 0; i < m_level.level.cards.Length; i++)
                                    {
                                        if (m_level.level.cards[i].state == StateCard.Liana)
                                        {
                                            // уничтожение лианы
                                            if (nextLiana == 0)
                                            {
                                                // At level zero, the last liana object is hidden and
                                                // the card becomes Normal and tappable.
                                                m_level.cardsLevel[i].GetComponent<Card>().lianaCard[curLiana - 1].SetActive(false);
                                                m_level.level.cards[i].state = StateCard.Normal;
                                                m_level.cardsLevel[i].GetComponent<UIButton>().enabled = true;
                                            }
                                            else
                                            {
                                                m_level.cardsLevel[i].GetComponent<Card>().lianaCard[curLiana - 1].SetActive(false);
                                                m_level.cardsLevel[i].GetComponent<Card>().lianaCard[nextLiana - 1].SetActive(true);
                                            }
                                            m_level.cardsLevel[i].GetComponent<Card>().animLianaCard.SetActive(true);
                                            // The particle amount follows the strength before the
                                            // cut; for example, curLiana 4 gives 4/2 + 2 = 4.
                                            m_level.cardsLevel[i].GetComponent<Card>().animLianaCard.GetComponent<ParticleSystem>().maxParticles = (curLiana / 2) + 2;
                                            m_level.cardsLevel[i].GetComponent<Card>().animLianaCard.GetComponent<ParticleSystem>().emissionRate = (curLiana / 2) + 2;
                                            m_level.cardsLevel[i].GetComponent<Card>().animLianaCard.GetComponent<ParticleSystem>().Play();
                                        }
                                    }
                                    // countMachete is lowered only after the loop, so the division
                                    // above used the count from before this cut.
                                    m_level.countMachete--;
                                    m_level.currentLiana = nextLiana;
                                    m_level.BlockBoster("LianaBooster");
                                }
                                break;
                        }
                        // Every non-bandage field match removes one branch level. With
                        // currentBranch 1, nextBranch is 0, so every branch card becomes Normal
                        // and tappable.
                        if (m_level.countBranch != 0)
                        {
                            int curBranch = m_level.currentBranch;
                            int nextBranch = m_level.currentBranch - 1;
                            PlaySpecSound("branch_card", m_level.currentCard);
                            for (int i = 0; i < m_level.level.cards.Length; i++)
                            {
                                if (m_level.level.cards[i].state >= StateCard.Branch_Add1 && m_level.level.cards[i].state <= StateCard.Branch_Sub1)
                                {
                                    // уничтожение ветки
                                    if (nextBranch == 0)
                                    {
                                        m_level.cardsLevel[i].GetComponent<Card>().branchCard[curBranch - 1].SetActive(false);
                                        m_level.level.cards[i].state = StateCard.Normal;
                                        m_level.cardsLevel[i].GetComponent<UIButton>().enabled = true;
                                    }
                                    else
                                    {
                                        m_level.cardsLevel[i].GetComponent<Card>().branchCard[curBranch - 1].SetActive(false);
                                        m_level.cardsLevel[i].GetComponent<Card>().branchCard[nextBranch - 1].SetActive(true);
                                    }
                                    m_level.cardsLevel[i].GetComponent<Card>().animBranchCard.SetActive(true);
                                    // These lower the particle limits by one per level, the
                                    // reverse of the pack-draw increments.
                                    m_level.cardsLevel[i].GetComponent<Card>().animBranchCard.GetComponent<ParticleSystem>().maxParticles--;
                                    m_level.cardsLevel[i].GetComponent<Card>().animBranchCard.GetComponent<ParticleSystem>().emissionRate--;
                                    m_level.cardsLevel[i].GetComponent<Card>().animBranchCard.GetComponent<ParticleSystem>().Play();
                                }
                            }
                            // countBranch and currentBranch fall together; once countBranch
                            // reaches 0, both the pack and the field branch blocks are skipped.
                            m_level.countBranch--;
                            m_level.currentBranch = nextBranch;
                            m_level.BlockBoster("BranchBooster");
                        }
                        if (m_level.countChain != 0)
                        {
                            // Every non-bandage field match breaks one chain level. The current
                            // level's break animation plays from the start, and HideChain hides
                            // that level and its animation 0.7 s later, while the next level, if
                            // any, is shown at once.
                            int curChain = m_level.currentChain;
                            int nextChain = m_level.currentChain - 1;
                            PlaySpecSound("chain_card", m_level.currentCard);
                            for (int i = 0; i < m_level.level.cards.Length; i++)
                            {
                                if (m_level.level.cards[i].state >= StateCard.Chain_3 && m_level.level.cards[i].state <= StateCard.Chain_5)
                                {
                                    m_level.cardsLevel[i].GetComponent<Card>().animChainCard[curChain - 1].SetActive(true);
                                    m_level.cardsLevel[i].GetComponent<Card>().animChainCard[curChain - 1].GetComponent<UI2DSpriteAnimation>().ResetToBeginning();
                                    m_level.cardsLevel[i].GetComponent<Card>().animChainCard[curChain - 1].GetComponent<UI2DSpriteAnimation>().Play();
                                    StartCoroutine(HideChain(m_level.cardsLevel[i].GetComponent<Card>().chainCard[curChain - 1], m_level.cardsLevel[i].GetComponent<Card>().animChainCard[curChain - 1]));
                                    // уничтожение цепочки
                                    if (nextChain == 0)
                                    {
                                        // When the chain is fully broken, the card becomes Normal
                                        // and its button is enabled.
                                        m_level.level.cards[i].state = StateCard.Normal;
                                        m_level.cardsLevel[i].GetComponent<UIButton>().enabled = true;
                                    }
                                    else
                                    {
                                        // показываем следующую цепочку
                                        m_level.cardsLevel[i].GetComponent<Card>().chainCard[nextChain - 1].SetActive(true);
                                    }
                                }
                            }
                            // As with the branch, once countChain is 0, neither this block nor the
                            // pack-draw reset runs.
                            m_level.countChain--;
                            m_level.currentChain = nextChain;
                            m_level.BlockBoster("ChainBooster");
                        }

                        // The moving card is raised to depth 100 and the old current card sent to
                        // -1, so the arriving card lies on top; FinishedMoveCard then sets it to
                        // 0.
                        GetComponent<UIWidget>().depth = 100;               // слой карточки
                        m_level.currentCardObj.GetComponent<UIWidget>().depth = -1; // для возможности расположения карты на нижней

                        // анимация "туманностей"
                        if (m_level.level.cards[numCard].under == UnderCard.GreenFay)
                        {
                            // The effect is spawned under the object named Content at the card's
                            // field position, read before the tween starts, with z -10; one
                            // instance is made per match and no reference to it is kept.
                            ParticleSystem ps = Instantiate(m_level.particleGreenFay);
                            ps.transform.parent = GameObject.Find("Content").transform;
                            ps.transform.localScale = new Vector3(1f, 1f, 1f);
                            ps.transform.localPosition = new Vector3(this.transform.localPosition.x, this.transform.localPosition.y, -10f);
                        }
                        else if(m_level.level.cards[numCard].under == UnderCard.BlueFay)
                        {
                            ParticleSystem ps = Instantiate(m_level.particleBlueFay);
                            ps.transform.parent = GameObject.Find("Content").transform;
                            ps.transform.localScale = new Vector3(1f, 1f, 1f);
                            ps.transform.localPosition = new Vector3(this.transform.localPosition.x, this.transform.localPosition.y, -10f);
                        }
                        else if (m_level.level.cards[numCard].under == UnderCard.RedFay)
                        {
                            ParticleSystem ps = Instantiate(m_level.particleRedFay);
                            ps.transform.parent = GameObject.Find("Content").transform;
                            ps.transform.localScale = new Vector3(1f, 1f, 1f);
                            ps.transform.localPosition = new Vector3(this.transform.localPosition.x, this.transform.localPosition.y, -10f);
                        }

                        // звук бонусных карт
                        if (m_level.level.cards[numCard].type == TypeCard.Gold || m_level.level.cards[numCard].type == TypeCard.Blue)
                        {
                            PlaySpecSound("bonus_cards", m_level.currentCard);
                        }
                        // сообщение для синей карты
                        if (m_level.level.cards[numCard].type == TypeCard.Blue)
                        {
                            // The message window is looked up by name on each blue-card match.
                            GameObject.Find("MessageWindow").GetComponent<MessageActivate>().ShowMessage(MessageActivate.Message.BlueCard);
                        }
                        m_level.CalculationScore(numCard);
                        // Only the field cards are blocked here, unlike the pack and bonus paths,
                        // which block the pack too; OpenCard unblocks them when the tween ends.
                        m_level.BlockCards(false);
                        // The position and scale tweens share one duration, so the card reaches
                        // the stack at pack scale; only the position tween carries the callback.
                        TweenPosition tweenPosition = TweenPosition.Begin(this.gameObject, m_level.speedCollectingCards, new Vector3(m_level.positionRightCards.x, m_level.positionRightCards.y, 0));
                        TweenScale.Begin(this.gameObject, m_level.speedCollectingCards, m_level.scalePackCards);
                        EventDelegate.Add(tweenPosition.onFinished, FinishedMoveCard, true);
                        // звук выбранной карты
                        PlaySpecSound("cards", m_level.currentCard);
                    }
                }
            }            
        }
    }

    /// <summary>
    /// Поворот карты
    /// </summary>
    void Update()
    {
        // Every Card runs Update, but only the one with the flag set advances the shared
        // rotationCard, whose turn runs from 100 down to 0.
        if (rotateCard)
        {
            // инициализация текстуры для верхней карты
            if (m_level.rotationCard.GetComponent<MegaPageFlip>().turn == 100)
            {
                // turn equals 100 only on the first frame of a flip, because each finished flip
                // resets it to 100. That frame loads the current card's face texture from
                // Resources/Texture, by object name plus an underscore, and shows the mesh.
                m_level.rotationCard.GetComponent<MeshRenderer>().materials[0].mainTexture = Resources.Load("Texture/" + m_level.currentCardObj.name + "_") as Texture2D;
                m_level.rotationCard.SetActive(true);
            }
            // The step scales with frame time: speedRotationCard 0.5 at 0.02 s per frame takes 10
            // off turn, so a flip lasts about 10 frames.
            m_level.rotationCard.GetComponent<MegaPageFlip>().turn -= 1000 * m_level.speedRotationCard * Time.deltaTime;

            // проявление рубашки при вращении
            if (m_level.rotationCard.GetComponent<MegaPageFlip>().turn < 100 & m_level.rotationCard.GetComponent<MegaPageFlip>().turn > 98)
            {
                // This applies on any frame with turn strictly between 98 and 100.
                m_level.rotationCard.GetComponent<MeshRenderer>().materials[0].color = new Color(255f, 255f, 255f, 255f);
            }
            // переключение текстур карт при вращении
            if (m_level.rotationCard.GetComponent<MegaPageFlip>().turn < 50 & m_level.rotationCard.GetComponent<MegaPageFlip>().turn > 45)
            {
                // On frames with turn strictly between 45 and 50, the mesh takes the face of the
                // card being drawn, currentPackCardObj.
                m_level.rotationCard.GetComponent<MeshRenderer>().materials[0].mainTexture = Resources.Load("Texture/" + m_level.currentPackCardObj.name + "_") as Texture2D;
            }
            if (m_level.rotationCard.GetComponent<MegaPageFlip>().turn <= 0) 
            {
                // At the end of the flip, the mesh is hidden, its texture dropped and turn set
                // back to 100 for the next flip, and the drawn card is placed on the right-hand
                // stack.
                m_level.rotationCard.SetActive(false);
                m_level.rotationCard.GetComponent<MeshRenderer>().materials[0].mainTexture = null;
                m_level.rotationCard.GetComponent<MegaPageFlip>().turn = 100f;
                m_level.currentPackCardObj.transform.localPosition = new Vector3(m_level.positionRightCards.x, m_level.positionRightCards.y, 0);
                // The Finished handler runs while both flags are still set; they are cleared after
                // it returns in either case.
                if (rotateBandageCard) // при наличии бинта
                {
                    FinishedFlipAfterBandage();
                }
                else // при обычном вращении карты
                {
                    FinishedFlipPackCard();
                }
                rotateCard = false;
                rotateBandageCard = false;
            }
        }
    }

    /// <summary>
    /// Событие вызывается по окончании анимации карты для правых карт
    /// </summary>
    private void FinishedMoveCard()
    {
        // очищает старый результат
        m_level.isDeleteOldResult = true;

        // Depth 0 is the resting layer for a card on the right-hand stack.
        GetComponent<UIWidget>().depth = 0; // слой карточки

        // делаем карту не активной для нажатия
        GetComponent<UIButton>().enabled = false;
        // The objects named drop_ and dropTrack_ plus this index are optional; when drop_ exists,
        // its scale tween starts and the track sprite is made fully opaque.
        GameObject drop = GameObject.Find("drop_" + numCard);
        if (drop)
        {
            // включаем пометку на нижней карте
            drop.GetComponent<TweenScale>().enabled = true;
            GameObject dropTrack = GameObject.Find("dropTrack_" + numCard);
            dropTrack.GetComponent<UISprite>().alpha = 1;
        }

        // выключаем тень и блик у карты
        shadow.SetActive(false);
        blik.SetActive(false);

        // удаляем карту с поля
        m_level.level.cards[numCard].isCardOnField = false;
        m_level.level.cards[numCard].isOpen = false;
        // если карта "помеха"
        m_level.level.cards[numCard].isNuisanceCards = false;
        m_level.cardsOnField.Remove(m_level.level.cards[numCard]);
        m_level.level.cards[numCard].row = RowCard.None;
        m_level.level.cards[numCard].column = ColumnCard.None;

        // currentCard must be set before OpenCard runs, because OpenCard re-enables every card
        // without a field slot except currentCard; this keeps this card's button off.
        m_level.currentCard = numCard;
        m_level.currentCardObj = this.gameObject;

        // если карта с сюрпризом
        if (m_level.level.cards[numCard].surprise == SurpriseCard.Mix)
        {
            // перемешиваем карты
            CardsSurprise cardsSurprise = m_level.GetComponent<CardsSurprise>();
            if (cardsSurprise)
            {
                // Mix surprise: the level's CardsSurprise component shuffles the cards, and with
                // no such component the surprise is skipped.
                cardsSurprise.MixCardsByEnemy();
            }
        }
        else if (m_level.level.cards[numCard].surprise == SurpriseCard.Steal)
        {
            CardsSurprise cardsSurprise = m_level.GetComponent<CardsSurprise>();
            if (cardsSurprise)
            {
                if (cardsSurprise.packs.Length > 0)
                {
                    foreach (var curCPack in cardsSurprise.packs)
                    {
                        // Finds the surprise pack for this level's group: with levelsInPack 20 and
                        // CurLevel 45, 45 / 20 + 1 gives pack 3. Only the first entry with count
                        // above 0 and the Steal surprise is used, and the search stops at the
                        // first pack whose number matches.
                        if (curCPack.num == (m_level.CurLevel / GM.levelsInPack) + 1)
                        {
                            if (curCPack.cards.Length > 0)
                            {
                                for (int j = 0; j < curCPack.cards.Length; j++)
                                {
                                    if (curCPack.cards[j].count > 0 && curCPack.cards[j].surprise == SurpriseCard.Steal)
                                    {
                                        cardsSurprise.StealCards(curCPack.cards[j].countStollenCards);
                                        break;
                                    }
                                }
                            }
                            break;
                        }
                    }
                }
            }
        }

        // переворачиваем карты в колоде
        OpenCard();
        m_level.isDeleteOldResult = true;
        m_level.VerifyEndLevel();
    }

    /// <summary>
    /// Событие вызывается по окончании анимации карты для карточки из колоды
    /// </summary>
    private void FinishedFlipPackCard()
    {
        // The drawn card shows its face sprite, named as the object plus an underscore, the same
        // name Update used for its texture.
        GetComponent<UISprite>().spriteName = name + "_"; // верхняя карта колоды становится открыта
        GetComponent<UIWidget>().depth = 0; // слой карточки
        GetComponent<UIButton>().enabled = false;

        m_level.currentCardObj.GetComponent<UIWidget>().depth = -1; // для возможности расположения карты на нижней

        m_level.currentCard = numCard;
        m_level.currentCardObj = this.gameObject;
        // Advances the pack index; past the last card it becomes -1 and the pack object null. With
        // 40 cards, index 39 goes to 40 and then to -1.
        m_level.currentPackCard++;
        if (m_level.currentPackCard >= m_level.level.cards.Length)
        {
            m_level.currentPackCard = -1;
        }
        if (m_level.currentPackCard == -1)
        {
            m_level.currentPackCardObj = null;
        }
        else
        {
            m_level.currentPackCardObj = m_level.cardsLevel[m_level.currentPackCard];
        }
        m_level.level.cards[numCard].status = StatusCard.Normal;
        m_level.ShowCountPackCards();

        // переворачиваем карты в колоде
        OpenCard();
        // VerifyEndLevel runs after OpenCard in every Finished handler, once indices and buttons
        // are updated.
        m_level.VerifyEndLevel();
    }

    /// <summary>
    /// Событие вызывается по окончании анимации карты для бонусов
    /// </summary>
    private void FinishedMoveBonusCard()
    {
        // карта становится открыта
        m_level.currentCardObj.GetComponent<UISprite>().spriteName = name + "_";
        // значение карты становится равным значению из бонуса
        m_level.level.cards[m_level.currentCard].value = m_level.level.bonusCards[numCard].value;
        // A bonus card does not replace currentCard: the current card object takes the bonus
        // card's face sprite and level.cards[currentCard] takes its value, so the next match is
        // checked against the bonus value. The bonus card itself drops to depth -1 with its button
        // off.
        GetComponent<UIWidget>().depth = -1; // слой карточки
        GetComponent<UIButton>().enabled = false;

        // обновляем индекс текущей карты
        m_level.currentBonusCard++;
        // если массив карт закончился
        if (m_level.currentBonusCard >= m_level.level.bonusCards.Length)
        {
            // Past the last bonus card the index becomes -1; with 3 bonus cards, index 2 goes to 3
            // and then to -1.
            m_level.currentBonusCard = -1; // говорим что больше нету карт
        }
        if (m_level.currentBonusCard == -1)
        {
            m_level.currentBonusCardObj = null;
        }
        else
        {
            m_level.currentBonusCardObj = m_level.bonusCardsLevel[m_level.currentBonusCard];
        }
        m_level.countBonusCard--;
        m_level.ShowCountBonusCards();

        // переворачиваем карты в колоде
        OpenCard();
        m_level.VerifyEndLevel();
    }

    /// <summary>
    /// Событие вызывается по окончании анимации карты для карточки из колоды при наличии бинта
    /// </summary>
    private void FinishedFlipAfterBandage()
    {
        // With the cheat on and pack cards left, SelectOpenCards runs first, and the flip
        // bookkeeping below still follows.
        if (m_level.isCheatActive && m_level.CountPackCard > 0)
        {
            // очищает старый результат
            m_level.isDeleteOldResult = true;
            m_level.SelectOpenCards();
        }

        // This works on currentPackCardObj, not on this card: the bandaged card stays where it is
        // and the drawn pack card becomes the current one. The object is non-null because the
        // bandage path starts a flip only when currentPackCard is not -1.
        m_level.currentPackCardObj.GetComponent<UISprite>().spriteName = m_level.currentPackCardObj.name + "_"; // верхняя карта колоды становится открыта
        m_level.currentPackCardObj.GetComponent<UIWidget>().depth = 0; // слой карточки
        m_level.currentPackCardObj.GetComponent<UIButton>().enabled = false;

        m_level.currentCardObj.GetComponent<UIWidget>().depth = -1; // для возможности расположения карты на нижней

        // currentCard takes the pack index before it is advanced, so it points at the card just
        // drawn.
        m_level.currentCard = m_level.currentPackCard;
        m_level.currentCardObj = m_level.currentPackCardObj;
        m_level.currentPackCard++;
        if (m_level.currentPackCard >= m_level.level.cards.Length)
        {
            m_level.currentPackCard = -1;
        }
        if (m_level.currentPackCard == -1)
        {
            m_level.currentPackCardObj = null;
        }
        else
        {
            m_level.currentPackCardObj = m_level.cardsLevel[m_level.currentPackCard];
        }
        m_level.ShowCountPackCards();

        // переворачиваем карты в колоде
        OpenCard();
        m_level.VerifyEndLevel();
    }

    /// <summary>
    /// Reveals each field card that no card of a higher layer covers in its 3x3 neighbourhood. It
    /// also turns the button back on for cards without a field slot other than currentCard, and for
    /// all bonus cards. Called at the end of each Finished handler.
    /// </summary>
    public void OpenCard()
    {
        // переворачивать карту после каждого хода
        for (int i = 0; i < m_level.level.cards.Length; i++)
        {
            if (m_level.level.cards[i].row != RowCard.None || m_level.level.cards[i].column != ColumnCard.None)
            {
                // The neighbourhood reaches one column and one row each way, clamped below at
                // First; for a card in column First, beginCol stays First and endCol is First + 1.
                int beginCol = (int)m_level.level.cards[i].column - 1;
                int beginRow = (int)m_level.level.cards[i].row - 1;
                int endCol = (int)m_level.level.cards[i].column + 1;
                int endRow = (int)m_level.level.cards[i].row + 1;
                if (beginCol < (int)ColumnCard.First)
                {
                    beginCol = (int)ColumnCard.First;
                }
                if (beginRow < (int)RowCard.First)
                {
                    beginRow = (int)RowCard.First;
                }
                // The upper edge is trimmed by one when it passes the enum's member count minus
                // one.
                if (endCol > Enum.GetValues(typeof(ColumnCard)).Length - 1)
                {
                    endCol--;
                }
                if (endRow > Enum.GetValues(typeof(RowCard)).Length - 1)
                {
                    endRow--;
                }
                // up becomes true when any card in the window has a greater layer than card i; the
                // inner scan covers every card for each of up to nine cells.
                bool up = false;
                for (int j = beginRow; j <= endRow; j++)
                {
                    for (int k = beginCol; k <= endCol; k++)
                    {
                        for (int n = 0; n < m_level.level.cards.Length; n++)
                        {
                            if ((int)m_level.level.cards[n].row == j && (int)m_level.level.cards[n].column == k && m_level.level.cards[n].layer > m_level.level.cards[i].layer)
                            {
                                up = true;
                            }
                        }
                    }
                }
                if (!up)
                {
                    // для золотой и синей карт
                    if (m_level.level.cards[i].type == TypeCard.Gold)
                    {
                        // Gold cards use the sprite name plus _Gold and show the blik at once at
                        // alpha 0.72; blue cards use _Blue and show it through DelayBlik after 1.4
                        // s.
                        m_level.cardsLevel[i].GetComponent<UISprite>().spriteName = m_level.level.cards[i].card.ToString() + "_Gold";
                        m_level.cardsLevel[i].GetComponent<Card>().blik.GetComponent<UI2DSprite>().color = new Color(1f, 1f, 1f, 0.72f);
                        m_level.cardsLevel[i].GetComponent<Card>().blik.SetActive(true);
                    }
                    else if (m_level.level.cards[i].type == TypeCard.Blue)
                    {
                        m_level.cardsLevel[i].GetComponent<UISprite>().spriteName = m_level.level.cards[i].card.ToString() + "_Blue";
                        m_level.cardsLevel[i].GetComponent<Card>().blik.GetComponent<UI2DSprite>().color = new Color(1f, 1f, 1f, 0.72f);
                        StartCoroutine(m_level.DelayBlik(m_level.cardsLevel[i].GetComponent<Card>().blik, 1.4f));
                    }
                    else if (m_level.level.cards[i].surprise == SurpriseCard.Mix)
                    {
                        // Mix and Steal surprise cards show their own fixed face sprites instead
                        // of their card sprite.
                        m_level.cardsLevel[i].GetComponent<UISprite>().spriteName = "CardMix_";
                    }
                    else if (m_level.level.cards[i].surprise == SurpriseCard.Steal)
                    {
                        m_level.cardsLevel[i].GetComponent<UISprite>().spriteName = "CardThief_";
                    }
                    else
                    {
                        m_level.cardsLevel[i].GetComponent<UISprite>().spriteName = m_level.level.cards[i].card + "_";
                    }
                    // для замка
                    if (m_level.level.cards[i].state != StateCard.Lock && m_level.level.cards[i].state != StateCard.LockGreen && m_level.level.cards[i].state != StateCard.LockPink && m_level.level.cards[i].state != StateCard.LockYellow && m_level.level.cards[i].state != StateCard.LockBlue &&
                        // для лианы и ветки и цепочки
                     m_level.level.cards[i].state != StateCard.Liana && (m_level.level.cards[i].state < StateCard.Branch_Add1 || m_level.level.cards[i].state > StateCard.Branch_Sub1) &&
                     (m_level.level.cards[i].state < StateCard.Chain_3 || m_level.level.cards[i].state > StateCard.Chain_5))
                    {
                        // Uncovered cards still carrying a lock of any colour, liana, branch or
                        // chain show their face but stay closed and untappable; the handlers in
                        // OnClickCard enable them once the obstacle is gone.
                        m_level.level.cards[i].isOpen = true;
                        m_level.cardsLevel[i].GetComponent<UIButton>().enabled = true;
                    }
                }
            }
            else if(i != m_level.currentCard)
            {
                // A card with no field slot, whether still in the pack or already played, gets its
                // button back, unless it is currentCard.
                m_level.cardsLevel[i].GetComponent<UIButton>().enabled = true;
            }
        }
        for (int i = 0; i < m_level.level.bonusCards.Length; i++)
        {
            // Every bonus card's button is enabled, whatever its index relative to
            // currentBonusCard.
            m_level.bonusCardsLevel[i].GetComponent<UIButton>().enabled = true;
        }
    }

    /// <summary>
    /// Выключает видимость цепочки
    /// </summary>
    public IEnumerator HideChain(GameObject chain, GameObject animChain, float delay = 0.7f)
    {
        // Runs as a coroutine of the tapped card, so it stops if that card's object is disabled or
        // destroyed before the delay ends.
        yield return new WaitForSeconds(delay);
        chain.SetActive(false);
        animChain.SetActive(false);
    }

    /// <summary>
    /// Для проигрывания определённого звука
    /// </summary>
    /// <param name="clipName">Име аудиоклипа</param>
    public void PlaySpecSound(string clipName, int i = 0)
    {
        // Sounds come from the UIPlaySound components on cardsLevel[i], not on this object, and
        // callers pass currentCard. Every component whose clip name equals clipName plays, and
        // nothing plays when no name matches.
        var audios = m_level.cardsLevel[i].GetComponents<UIPlaySound>();
        foreach (var audio in audios)
        {
            if (audio.audioClip.name == clipName)
            {
                audio.Play();
            }
        }
    }
}
