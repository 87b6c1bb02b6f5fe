/*
 * Shuffles the level's eligible cards with an animated swap, and opens pack cards one after
 * another. MixCardsByEnemy swaps card data and object names between random pairs through the Level
 * cached in Start. It hides each moved card and slides a temporary copy of it, parented under the
 * CardsMoveEffect object. FinishMoveEffect and DestroyTempCards run as tween callbacks to fade the
 * cards back in and remove the copies. StealCards repeats itself through OpenSomeCards at
 * half-second intervals.
 */
using UnityEngine;
using System.Collections;

public class CardsSurprise : MonoBehaviour {

		/* variables */
		private Level m_level;
		public PackObject[] packs;

		/* Текущий уровень */
		void Start () {
				m_level = GameObject.Find ("LevelWindow").GetComponent<Level> ();
		}

		/* Смешать карты */
		public void MixCardsByEnemy () {

				int random;

				NameCard tempName;

				int tempValue;

				string tempNameString;

				Vector3 tempPosition;


				// A card is eligible only if it is not the joker, has both a row and a column
				// other than None, and is neither Gold nor Blue; the swap loop and the partner
				// search below apply the same test.
				int eligibleCount = 0;

				for (int j = 0; j < m_level.level.cards.Length; j++) {
						if ((m_level.level.cards [j].card != NameCard.CardJoker) && (m_level.level.cards [j].row != RowCard.None) && (m_level.level.cards [j].column != ColumnCard.None) && (m_level.level.cards [j].type != TypeCard.Gold) && (m_level.level.cards [j].type != TypeCard.Blue)) {
								eligibleCount++;
						}
				}
				// Two eligible cards are needed because the partner loop must find an eligible
				// index other than i, and with only one it would never end.
				if (eligibleCount > 1) {
						for (int i = 0; i < m_level.level.cards.Length; i++) {
				
								if ((m_level.level.cards [i].card != NameCard.CardJoker) && (m_level.level.cards [i].row != RowCard.None) && (m_level.level.cards [i].column != ColumnCard.None) && (m_level.level.cards [i].type != TypeCard.Gold) && (m_level.level.cards [i].type != TypeCard.Blue)) {
										
										// Partners are always eligible, so cards move only within
										// the eligible set and ineligible cards keep their slots;
										// a card already swapped can move again later, e.g. index
										// 0 swaps with 2, then index 2 with 1.
										do {
												random = Random.Range (0, m_level.level.cards.Length);
										} while((m_level.level.cards [random].card == NameCard.CardJoker) || (m_level.level.cards [random].row == RowCard.None) || (m_level.level.cards [random].column == ColumnCard.None) || (m_level.level.cards [random].type == TypeCard.Gold) || (m_level.level.cards [random].type == TypeCard.Blue) || (i == random));
										
										tempName = m_level.level.cards [i].card;
										tempValue = m_level.level.cards [i].value;
										tempNameString = m_level.cardsLevel [i].name;
										tempPosition = m_level.cardsLevel [i].transform.localPosition;


										GameObject tempCardMoveEffect = Instantiate (m_level.cardMoveEffect);
										tempCardMoveEffect.transform.parent = GameObject.Find ("CardsMoveEffect").transform;
										tempCardMoveEffect.transform.localPosition = m_level.cardsLevel [i].transform.localPosition;
										tempCardMoveEffect.transform.localScale = Vector3.one;
										tempCardMoveEffect.GetComponent<UISprite> ().spriteName = m_level.cardsLevel [i].GetComponent<UISprite> ().spriteName;
										tempCardMoveEffect.GetComponent<UISprite> ().depth = m_level.cardsLevel [i].GetComponent<UISprite> ().depth + 1;
										tempCardMoveEffect.name = i.ToString ();

										m_level.level.cards [i].value = m_level.level.cards [random].value;
										m_level.level.cards [random].value = tempValue;

										m_level.level.cards [i].card = m_level.level.cards [random].card;
										m_level.level.cards [random].card = tempName;

										m_level.cardsLevel [i].name = m_level.cardsLevel [random].name;
										m_level.cardsLevel [random].name = tempNameString;


										m_level.cardsLevel [i].GetComponent<UISprite> ().spriteName = m_level.level.cards [i].card.ToString ();
										m_level.cardsLevel [random].GetComponent<UISprite> ().spriteName = m_level.level.cards [random].card.ToString ();



										// Only the real card at slot i is hidden here;
										// FinishMoveEffect later fades every card in the level
										// back to full alpha.
										m_level.cardsLevel [i].GetComponent<UISprite> ().alpha = 0;



										if (tempCardMoveEffect.name == i.ToString ()) {
												// The copy shows slot i's card from before the swap
												// and slides to the partner's position in 0.3
												// seconds; FinishMoveEffect runs as each copy
												// arrives.
												TweenPosition moveToPartner = TweenPosition.Begin (tempCardMoveEffect, 0.3f, m_level.cardsLevel [random].transform.localPosition);
												moveToPartner.method = UITweener.Method.EaseOut;
												EventDelegate.Add (moveToPartner.onFinished, FinishMoveEffect);
										}

										if (tempCardMoveEffect.name == random.ToString ()) {
												TweenPosition moveBack = TweenPosition.Begin (tempCardMoveEffect, 0.3f, tempPosition);
												moveBack.method = UITweener.Method.EaseOut;
										}


								}
						}	

				}
		}

		/* Закончился эффект перемещения */
		private void FinishMoveEffect () {
        
				for (int i = 0; i < m_level.cardsLevel.Length; i++) {
						TweenAlpha.Begin (m_level.cardsLevel [i], 0.3f, 1f);
				}
        
				GameObject container = GameObject.Find ("CardsMoveEffect");
				
				// GetComponentsInChildren includes the container's own transform, so the name
				// check skips it; each copy fades out over 0.3 seconds and then calls
				// DestroyTempCards.
				foreach (Transform child in container.GetComponentsInChildren<Transform>()) {
						if (child.name != container.name) {
								TweenAlpha tempAlpha = TweenAlpha.Begin (child.gameObject, 0.3f, 0f);
								EventDelegate.Add (tempAlpha.onFinished, DestroyTempCards);
						}
						
				}
				
		}

		/* Удалить временные карты */
		private void DestroyTempCards () {
				GameObject container = GameObject.Find ("CardsMoveEffect");
				foreach (Transform child in container.GetComponentsInChildren<Transform>()) {
						if (child.name != container.name) {
								Destroy (child.gameObject);
						}

				}
		}

	/// <summary>
	/// StealCards(3) opens a card now, another after 0.5 seconds and a third after 1 second; with
	/// the default 0 the count drops to -1, so just one card opens. The chain stops early once
	/// countPackCard reaches 0.
	/// </summary>
	public void StealCards (int cardsToSteal = 0) {
		if (m_level.countPackCard > 0) {
			m_level.currentPackCardObj.GetComponent<Card> ().rotateCard = true;
			m_level.ResetSteps ();
			m_level.currentCardObj.GetComponent<Card> ().PlaySpecSound ("cards", m_level.currentCard);
			m_level.VerifyEndLevel ();
			cardsToSteal--;
			if (cardsToSteal > 0) {
				StartCoroutine (OpenSomeCards (cardsToSteal));
			}
		}
	}

	private IEnumerator OpenSomeCards (int cardsToSteal) {
		yield return new WaitForSeconds (0.5f);
		StealCards (cardsToSteal);
	}
}
