/*
 * Sells in-app products through Unity Purchasing and turns finished purchases into game rewards
 * and analytics events. Start starts store initialization once, registering the declared product
 * IDs, and OnInitialized keeps the resulting controller and extension provider in static fields
 * that every Purchaser instance shares. Each public Buy method stores its lot argument, reads the
 * entry keyed "0" in SocialManager.Instance.ActionData to pick a base, discounted or bonus-gold
 * variant of its product, and passes that ID to BuyProductID, which starts an asynchronous store
 * purchase. The store later calls ProcessPurchase, which matches the purchased ID against each
 * product family, forwards lot, transaction ID and receipt to SocialManager.BuyGold, and reports
 * the sale through PurchaseAnalytics. OnPurchaseFailed and OnInitializeFailed only log.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using System.Collections.Generic;

namespace CompleteProject
{
    // Deriving the Purchaser class from IStoreListener enables it to receive messages from Unity Purchasing.
    public class Purchaser : MonoBehaviour, IStoreListener
    {
        /// <summary>
        /// Static, so the controller outlives this component and is shared by every Purchaser
        /// instance and scene; only OnInitialized assigns it, and BuyProductID reads its products
        /// collection to find and buy items.
        /// </summary>
        private static IStoreController m_StoreController;          // The Unity Purchasing system.
        /// <summary>
        /// Assigned together with m_StoreController in OnInitialized; IsInitialized requires both
        /// to be set, and RestorePurchases uses it to fetch the Apple extension.
        /// </summary>
        private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.
        /// <summary>
        /// Set by every Buy method that takes a lot argument and read by ProcessPurchase, which
        /// passes it to SocialManager.BuyGold. It holds one value at a time and is not cleared
        /// after a purchase, so it carries whatever the most recent Buy call stored.
        /// </summary>
        private string lot;
        /// <summary>
        /// Looked up by GameObject name in Start and used by PurchaseAnalytics to record each
        /// granted purchase with its sale flag.
        /// </summary>
        private DevtodevSolitaire analytics;

        // Product identifiers for all products capable of being purchased: 
        // "convenience" general identifiers for use with Purchasing, and their store-specific identifier 
        // counterparts for use with and outside of Unity Purchasing. Define store-specific identifiers 
        // also on each platform's publisher dashboard (iTunes Connect, Google Play Developer Console, etc.)

        // General product identifiers for the consumable, non-consumable, and subscription products.
        // Use these handles in the code to reference which product to purchase. Also use these values 
        // when defining the Product Identifiers on the store. Except, for illustration purposes, the 
        // kProductIDSubscription - it has custom Apple and Google identifiers. We declare their store-
        // specific mapping to Unity Purchasing's AddProduct, below.
        public static string kProductIDConsumable = "consumable";
        public static string kProductIDNonConsumable = "nonconsumable";
        public static string kProductIDSubscription = "subscription";

        /// <summary>
        /// Registered and bought like the other consumables, but ProcessPurchase has no branch for
        /// this ID, so a completed purchase of it reaches the unrecognized-product log and is still
        /// returned as Complete.
        /// </summary>
        public static string kAndroidTestPurchased = "android.test.purchased";
        /// <summary>
        /// Base IDs of the sellable lots; each Buy method falls back to its base ID whenever the
        /// ActionData code or the computed percentage matches none of its variants.
        /// </summary>
        public static string kProductIDGold1600 = "gold1600";
        public static string kProductIDGold760 = "gold760";
        public static string kProductIDGold240 = "gold240";
        public static string kProductIDGold120 = "gold120";
        public static string kProductIDGold50 = "gold50";
        public static string kProductIDAdDelete = "addelete";
        public static string kProductIDUltimatum = "ultimatum";
        public static string kProductIDReliableOption = "reliable_option";
        public static string kProductIDSensibleApproach = "sensible_approach";
        public static string kProductIDStandardSet = "standard_set";
        public static string kProductIDNewbieSet = "newbie_set";

        //Sale Lots
        public static string kProductIDGold1600_price20 = "gold1600_price20";
        /// <summary>
        /// Discount variants, chosen by the Buy methods when 100 minus the truncated coefficient
        /// times 100 equals the suffix; ProcessPurchase reports them with the same gold amount as
        /// the base lot and the sale flag set.
        /// </summary>
        public static string kProductIDGold760_price20 = "gold760_price20";
        public static string kProductIDGold240_price20 = "gold240_price20";
        public static string kProductIDGold120_price20 = "gold120_price20";
        public static string kProductIDGold50_price20 = "gold50_price20";
        public static string kProductIDUltimatum_price20 = "ultimatum_price20";
        public static string kProductIDReliableOption_price20 = "reliable_option_price20";
        public static string kProductIDSensibleApproach_price20 = "sensible_approach_price20";
        public static string kProductIDStandardSet_price20 = "standard_set_price20";
        public static string kProductIDNewbieSet_price20 = "newbie_set_price20";

        /// <summary>
        /// These two discount levels exist only for the Newbie and Standard sets, and only
        /// BuyNewbieSet and BuyStandardSet can select them.
        /// </summary>
        public static string kProductIDNewbieSet_price30 = "newbie_set_price30";
        public static string kProductIDStandardSet_price40 = "standard_set_price40";

        /// <summary>
        /// Fifty-percent discount variants, available for every lot family except ad removal.
        /// </summary>
        public static string kProductIDGold1600_price50 = "gold1600_price50";
        public static string kProductIDGold760_price50 = "gold760_price50";
        public static string kProductIDGold240_price50 = "gold240_price50";
        public static string kProductIDGold120_price50 = "gold120_price50";
        public static string kProductIDGold50_price50 = "gold50_price50";
        public static string kProductIDUltimatum_price50 = "ultimatum_price50";
        public static string kProductIDReliableOption_price50 = "reliable_option_price50";
        public static string kProductIDSensibleApproach_price50 = "sensible_approach_price50";
        public static string kProductIDStandardSet_price50 = "standard_set_price50";
        public static string kProductIDNewbieSet_price50 = "newbie_set_price50";

        /// <summary>
        /// Extra discount levels selected by just one Buy method each: 60 by BuyGold120 and
        /// BuyReliableOption, 70 by BuyUltimatum, 80 by BuyGold120.
        /// </summary>
        public static string kProductIDGold120_price60 = "gold120_price60";
        public static string kProductIDReliableOption_price60 = "reliable_option_price60";
        public static string kProductIDUltimatum_price70 = "ultimatum_price70";
        public static string kProductIDGold120_price80 = "gold120_price80";

        //Gold Lots
        public static string kProductIDGold1600_gold20 = "gold1600_gold20";
        /// <summary>
        /// Bonus-gold variants, chosen when the rounded coefficient times 100, minus 100, equals
        /// 20; ProcessPurchase reports them with the base gold amount raised by a fifth.
        /// </summary>
        public static string kProductIDGold760_gold20 = "gold760_gold20";
        public static string kProductIDGold240_gold20 = "gold240_gold20";
        public static string kProductIDGold120_gold20 = "gold120_gold20";
        public static string kProductIDGold50_gold20 = "gold50_gold20";
        public static string kProductIDUltimatum_gold20 = "ultimatum_gold20";
        public static string kProductIDReliableOption_gold20 = "reliable_option_gold20";
        public static string kProductIDSensibleApproach_gold20 = "sensible_approach_gold20";
        public static string kProductIDStandardSet_gold20 = "standard_set_gold20";
        public static string kProductIDNewbieSet_gold20 = "newbie_set_gold20";

        /// <summary>
        /// Bonus-gold variants for a computed bonus of 50; ProcessPurchase reports them with the
        /// base gold amount multiplied by one and a half.
        /// </summary>
        public static string kProductIDGold1600_gold50 = "gold1600_gold50";
        public static string kProductIDGold760_gold50 = "gold760_gold50";
        public static string kProductIDGold240_gold50 = "gold240_gold50";
        public static string kProductIDGold120_gold50 = "gold120_gold50";
        public static string kProductIDGold50_gold50 = "gold50_gold50";
        public static string kProductIDUltimatum_gold50 = "ultimatum_gold50";
        public static string kProductIDReliableOption_gold50 = "reliable_option_gold50";
        public static string kProductIDSensibleApproach_gold50 = "sensible_approach_gold50";
        public static string kProductIDStandardSet_gold50 = "standard_set_gold50";
        public static string kProductIDNewbieSet_gold50 = "newbie_set_gold50";
        /// <summary>
        /// Store-specific name for the subscription, used only in the IDs mapping passed to
        /// AddProduct; purchase code refers to the subscription through kProductIDSubscription.
        /// </summary>
        private static string kProductNameAppleSubscription = "com.unity3d.subscription.new";

        /// <summary>
        /// Google Play counterpart of the Apple subscription name, likewise referenced only in the
        /// IDs mapping.
        /// </summary>
        private static string kProductNameGooglePlaySubscription = "com.unity3d.subscription.original";

        /// <summary>
        /// Unity calls Start once before the first frame this component is enabled, so this is
        /// where store setup and the analytics lookup happen.
        /// </summary>
        void Start()
        {
            // Because the controller is static, a Purchaser created in a later scene skips
            // initialization when an earlier one already succeeded; after OnInitializeFailed the
            // field stays null, so the next Start tries again.
            if (m_StoreController == null)
            {
                InitializePurchasing();
            }

            // GameObject.Find searches only active objects by exact name; the analytics component
            // must be reachable here, because PurchaseAnalytics calls it after every granted
            // purchase.
            analytics = GameObject.Find("[devtodev_initialize]").GetComponent<DevtodevSolitaire>();
        }

        /// <summary>
        /// Builds the product catalogue and hands it to Unity Purchasing; the result arrives later
        /// through OnInitialized or OnInitializeFailed, not as a return value.
        /// </summary>
        public void InitializePurchasing()
        {
            // Prevents a second registration when the static references are already set, for
            // example when this public method is called again by hand.
            if (IsInitialized())
            {
                return;
            }

            // StandardPurchasingModule supplies the store implementation for the running platform;
            // the builder collects product definitions until Initialize is called.
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            // A product absent from this list is not in m_StoreController.products after
            // initialization, so BuyProductID's WithID lookup returns null for it and the purchase
            // is refused with a log.
            builder.AddProduct(kProductIDConsumable, ProductType.Consumable);
            builder.AddProduct(kAndroidTestPurchased, ProductType.Consumable);
            builder.AddProduct(kProductIDGold1600, ProductType.Consumable);
            builder.AddProduct(kProductIDGold760, ProductType.Consumable);
            builder.AddProduct(kProductIDGold240, ProductType.Consumable);
            builder.AddProduct(kProductIDGold120, ProductType.Consumable);
            builder.AddProduct(kProductIDGold50, ProductType.Consumable);
            builder.AddProduct(kProductIDUltimatum, ProductType.Consumable);
            builder.AddProduct(kProductIDReliableOption, ProductType.Consumable);
            builder.AddProduct(kProductIDSensibleApproach, ProductType.Consumable);
            builder.AddProduct(kProductIDStandardSet, ProductType.Consumable);
            builder.AddProduct(kProductIDNewbieSet, ProductType.Consumable);

            // Every discount and bonus variant is registered as its own Consumable product, so
            // each variant must also exist under exactly this ID on the store side to become
            // available for purchase.
            builder.AddProduct(kProductIDGold1600_price20, ProductType.Consumable);
            builder.AddProduct(kProductIDGold760_price20, ProductType.Consumable);
            builder.AddProduct(kProductIDGold240_price20, ProductType.Consumable);
            builder.AddProduct(kProductIDGold120_price20, ProductType.Consumable);
            builder.AddProduct(kProductIDGold50_price20, ProductType.Consumable);
            builder.AddProduct(kProductIDUltimatum_price20, ProductType.Consumable);
            builder.AddProduct(kProductIDReliableOption_price20, ProductType.Consumable);
            builder.AddProduct(kProductIDSensibleApproach_price20, ProductType.Consumable);
            builder.AddProduct(kProductIDStandardSet_price20, ProductType.Consumable);
            builder.AddProduct(kProductIDNewbieSet_price20, ProductType.Consumable);

            // Registered separately from the 20 and 50 levels because only the Newbie and Standard
            // sets offer them.
            builder.AddProduct(kProductIDNewbieSet_price30, ProductType.Consumable);
            builder.AddProduct(kProductIDStandardSet_price40, ProductType.Consumable);

            builder.AddProduct(kProductIDGold1600_price50, ProductType.Consumable);
            builder.AddProduct(kProductIDGold760_price50, ProductType.Consumable);
            builder.AddProduct(kProductIDGold240_price50, ProductType.Consumable);
            builder.AddProduct(kProductIDGold120_price50, ProductType.Consumable);
            builder.AddProduct(kProductIDGold50_price50, ProductType.Consumable);
            builder.AddProduct(kProductIDUltimatum_price50, ProductType.Consumable);
            builder.AddProduct(kProductIDReliableOption_price50, ProductType.Consumable);
            builder.AddProduct(kProductIDSensibleApproach_price50, ProductType.Consumable);
            builder.AddProduct(kProductIDStandardSet_price50, ProductType.Consumable);
            builder.AddProduct(kProductIDNewbieSet_price50, ProductType.Consumable);

            // The remaining single-family discounts; a Buy method choosing any of these relies on
            // the registration here.
            builder.AddProduct(kProductIDGold120_price60, ProductType.Consumable);
            builder.AddProduct(kProductIDReliableOption_price60, ProductType.Consumable);

            builder.AddProduct(kProductIDUltimatum_price70, ProductType.Consumable);

            builder.AddProduct(kProductIDGold120_price80, ProductType.Consumable);

            // Bonus-gold variants for all ten lot families, in the same order as their field
            // declarations.
            builder.AddProduct(kProductIDGold1600_gold20, ProductType.Consumable);
            builder.AddProduct(kProductIDGold760_gold20, ProductType.Consumable);
            builder.AddProduct(kProductIDGold240_gold20, ProductType.Consumable);
            builder.AddProduct(kProductIDGold120_gold20, ProductType.Consumable);
            builder.AddProduct(kProductIDGold50_gold20, ProductType.Consumable);
            builder.AddProduct(kProductIDUltimatum_gold20, ProductType.Consumable);
            builder.AddProduct(kProductIDReliableOption_gold20, ProductType.Consumable);
            builder.AddProduct(kProductIDSensibleApproach_gold20, ProductType.Consumable);
            builder.AddProduct(kProductIDStandardSet_gold20, ProductType.Consumable);
            builder.AddProduct(kProductIDNewbieSet_gold20, ProductType.Consumable);

            builder.AddProduct(kProductIDGold1600_gold50, ProductType.Consumable);
            builder.AddProduct(kProductIDGold760_gold50, ProductType.Consumable);
            builder.AddProduct(kProductIDGold240_gold50, ProductType.Consumable);
            builder.AddProduct(kProductIDGold120_gold50, ProductType.Consumable);
            builder.AddProduct(kProductIDGold50_gold50, ProductType.Consumable);
            builder.AddProduct(kProductIDUltimatum_gold50, ProductType.Consumable);
            builder.AddProduct(kProductIDReliableOption_gold50, ProductType.Consumable);
            builder.AddProduct(kProductIDSensibleApproach_gold50, ProductType.Consumable);
            builder.AddProduct(kProductIDStandardSet_gold50, ProductType.Consumable);
            builder.AddProduct(kProductIDNewbieSet_gold50, ProductType.Consumable);

            // Ad removal is registered as Consumable like the gold lots; its lasting effect comes
            // from the ad_delete preference that ProcessPurchase writes.
            builder.AddProduct(kProductIDAdDelete, ProductType.Consumable);
            // The only NonConsumable product; ProcessPurchase just logs it.
            builder.AddProduct(kProductIDNonConsumable, ProductType.NonConsumable);
            // The IDs map tells Unity Purchasing which store-specific name to use on each store,
            // while the game keeps using the general ID.
            builder.AddProduct(kProductIDSubscription, ProductType.Subscription, new IDs
            {
                    { kProductNameAppleSubscription, AppleAppStore.Name },
                    { kProductNameGooglePlaySubscription, GooglePlay.Name },
            });
            // And finish adding the subscription product. Notice this uses store-specific IDs, illustrating
            // if the Product ID was configured differently between Apple and Google stores. Also note that
            // one uses the general kProductIDSubscription handle inside the game - the store-specific IDs 
            // must only be referenced here. 
            UnityPurchasing.Initialize(this, builder);
        }


        /// <summary>
        /// Both references arrive in the same OnInitialized call, so in practice they are set or
        /// null together.
        /// </summary>
        private bool IsInitialized()
        {
            // Only say we are initialized if both the Purchasing references are set.
            return m_StoreController != null && m_StoreExtensionProvider != null;
        }

        public void BuyConsumable()
        {
            // Buy the consumable product using its general identifier. Expect a response either 
            // through ProcessPurchase or OnPurchaseFailed asynchronously.
            BuyProductID(kProductIDConsumable);
        }

        public void BuyNonConsumable()
        {
            // Buy the non-consumable product using its general identifier. Expect a response either 
            // through ProcessPurchase or OnPurchaseFailed asynchronously.
            BuyProductID(kProductIDNonConsumable);
        }

        public void BuySubscription()
        {
            // Buy the subscription product using its the general identifier. Expect a response either 
            // through ProcessPurchase or OnPurchaseFailed asynchronously.
            // Notice how we use the general product identifier in spite of this ID being mapped to
            // custom store-specific identifiers above.
            BuyProductID(kProductIDSubscription);
        }

        /// <summary>
        /// Buys the platform test product directly, with no lot and no variant selection.
        /// </summary>
        public void BuyAndroidTestPurchased()
        {
            BuyProductID(kAndroidTestPurchased);
        }

        /// <summary>
        /// The chosen variant depends on ActionData["0"]: code "105" selects a bonus-gold variant,
        /// "104" or "102" selects a discount variant, and any other code buys the base lot.
        /// Koefs[0] belongs to this lot; the other Buy methods read their own index.
        /// </summary>
        public void BuyGold1600(string lot_)
        {
            // Stored before buying because ProcessPurchase runs later, asynchronously, and needs
            // the lot to grant the purchase.
            lot = lot_;

            // ActionData["0"] and its Code are read again in each comparison; a code matching
            // neither branch falls through to the base product.
            if (SocialManager.Instance.ActionData["0"].Code == "105")
            {
                // The coefficient is a multiplier on gold: Koefs[0] = 1.5 gives Round(150) - 100 =
                // 50 and selects gold1600_gold50. Rounding absorbs small floating-point error in
                // the product before it is compared with 20 or 50.
                int gold = (int)System.Math.Round(SocialManager.Instance.ActionData["0"].Koefs[0] * 100, 0) - 100;
                // Only 20 and 50 have variants; any other bonus, such as 30, buys the base lot.
                if (gold == 20)
                    BuyProductID(kProductIDGold1600_gold20);
                else if (gold == 50)
                    BuyProductID(kProductIDGold1600_gold50);
                else
                    BuyProductID(kProductIDGold1600);
            }
            else if (SocialManager.Instance.ActionData["0"].Code == "104" || SocialManager.Instance.ActionData["0"].Code == "102")
            {
                // The coefficient is a price multiplier and the product is truncated toward zero
                // rather than rounded: Koefs[0] = 0.5 gives 100 - 50 = 50 and selects
                // gold1600_price50; 0.8 gives 20 and selects gold1600_price20.
                int price = 100 - (int)(SocialManager.Instance.ActionData["0"].Koefs[0] * 100); ;
                // Only 20 and 50 have discount variants for this lot; any other value buys the
                // base product.
                if (price == 20)
                    BuyProductID(kProductIDGold1600_price20);
                else if (price == 50)
                    BuyProductID(kProductIDGold1600_price50);
                else
                    BuyProductID(kProductIDGold1600);
            }
            else
            {
                // Used when the code is neither a bonus nor a discount code.
                BuyProductID(kProductIDGold1600);
            }
        }

        /// <summary>
        /// Same selection as BuyGold1600, reading Koefs[1] and accepting both "104" and "102" on
        /// the discount path.
        /// </summary>
        public void BuyGold760(string lot_)
        {
            lot = lot_;

            // Code "105" again selects the bonus-gold path.
            if (SocialManager.Instance.ActionData["0"].Code == "105")
            {
                int gold = (int)System.Math.Round(SocialManager.Instance.ActionData["0"].Koefs[1] * 100, 0) - 100;
                if (gold == 20)
                    BuyProductID(kProductIDGold760_gold20);
                else if (gold == 50)
                    BuyProductID(kProductIDGold760_gold50);
                else
                    BuyProductID(kProductIDGold760);
            }
            else if (SocialManager.Instance.ActionData["0"].Code == "104" || SocialManager.Instance.ActionData["0"].Code == "102")
            {
                // Example: Koefs[1] = 0.5 gives 100 - 50 = 50 and selects gold760_price50.
                int price = 100 - (int)(SocialManager.Instance.ActionData["0"].Koefs[1] * 100); ;
                if (price == 20)
                    BuyProductID(kProductIDGold760_price20);
                else if (price == 50)
                    BuyProductID(kProductIDGold760_price50);
                else
                    BuyProductID(kProductIDGold760);
            }
            else
            {
                BuyProductID(kProductIDGold760);
            }
        }

        /// <summary>
        /// Same pattern with Koefs[2], but only code "102" reaches the discount path; with "104"
        /// this method buys the base lot.
        /// </summary>
        public void BuyGold240(string lot_)
        {
            lot = lot_;

            if (SocialManager.Instance.ActionData["0"].Code == "105")
            {
                int gold = (int)System.Math.Round(SocialManager.Instance.ActionData["0"].Koefs[2] * 100, 0) - 100;
                if (gold == 20)
                    BuyProductID(kProductIDGold240_gold20);
                else if (gold == 50)
                    BuyProductID(kProductIDGold240_gold50);
                else
                    BuyProductID(kProductIDGold240);
            }
            else if (SocialManager.Instance.ActionData["0"].Code == "102")
            {
                // Example: Koefs[2] = 0.8 gives 100 - 80 = 20 and selects gold240_price20.
                int price = 100 - (int)(SocialManager.Instance.ActionData["0"].Koefs[2] * 100); ;
                if (price == 20)
                    BuyProductID(kProductIDGold240_price20);
                else if (price == 50)
                    BuyProductID(kProductIDGold240_price50);
                else
                    BuyProductID(kProductIDGold240);
            }
            else
            {
                BuyProductID(kProductIDGold240);
            }
        }

        /// <summary>
        /// Reads Koefs[3]; the discount path accepts only "102" and offers four discount levels:
        /// 20, 50, 60 and 80.
        /// </summary>
        public void BuyGold120(string lot_)
        {
            lot = lot_;

            if (SocialManager.Instance.ActionData["0"].Code == "105")
            {
                int gold = (int)System.Math.Round(SocialManager.Instance.ActionData["0"].Koefs[3] * 100, 0) - 100;
                if (gold == 20)
                    BuyProductID(kProductIDGold120_gold20);
                else if (gold == 50)
                    BuyProductID(kProductIDGold120_gold50);
                else
                    BuyProductID(kProductIDGold120);
            }
            else if (SocialManager.Instance.ActionData["0"].Code == "102")
            {
                // Example: Koefs[3] = 0.4 gives 100 - 40 = 60 and selects gold120_price60; 0.2
                // gives 80 and selects gold120_price80.
                int price = 100 - (int)(SocialManager.Instance.ActionData["0"].Koefs[3] * 100); ;
                // The comparisons are exact, so a value between the listed levels buys the base
                // lot.
                if (price == 20)
                    BuyProductID(kProductIDGold120_price20);
                else if (price == 50)
                    BuyProductID(kProductIDGold120_price50);
                else if (price == 60)
                    BuyProductID(kProductIDGold120_price60);
                else if (price == 80)
                    BuyProductID(kProductIDGold120_price80);
                else
                    BuyProductID(kProductIDGold120);
            }
            else
            {
                BuyProductID(kProductIDGold120);
            }
        }

        /// <summary>
        /// Reads Koefs[4]; bonus on "105", discounts of 20 or 50 on "102", base lot otherwise.
        /// </summary>
        public void BuyGold50(string lot_)
        {
            lot = lot_;

            if (SocialManager.Instance.ActionData["0"].Code == "105")
            {
                int gold = (int)System.Math.Round(SocialManager.Instance.ActionData["0"].Koefs[4] * 100, 0) - 100;
                if (gold == 20)
                    BuyProductID(kProductIDGold50_gold20);
                else if (gold == 50)
                    BuyProductID(kProductIDGold50_gold50);
                else
                    BuyProductID(kProductIDGold50);
            }
            else if (SocialManager.Instance.ActionData["0"].Code == "102")
            {
                // Example: Koefs[4] = 0.5 gives 50 and selects gold50_price50.
                int price = 100 - (int)(SocialManager.Instance.ActionData["0"].Koefs[4] * 100); ;
                if (price == 20)
                    BuyProductID(kProductIDGold50_price20);
                else if (price == 50)
                    BuyProductID(kProductIDGold50_price50);
                else
                    BuyProductID(kProductIDGold50);
            }
            else
            {
                BuyProductID(kProductIDGold50);
            }
        }

        /// <summary>
        /// Ad removal has no variants and does not consult ActionData; it stores the lot and buys
        /// the single product.
        /// </summary>
        public void BuyAdDelete(string lot_)
        {
            // ProcessPurchase writes the ad_delete preference only when this lot is not empty.
            lot = lot_;

            BuyProductID(kProductIDAdDelete);
        }

        /// <summary>
        /// Reads Koefs[7]; the discount path accepts only "102" and adds a 70 level to the usual 20
        /// and 50.
        /// </summary>
        public void BuyUltimatum(string lot_)
        {
            lot = lot_;

            if (SocialManager.Instance.ActionData["0"].Code == "105")
            {
                // Example: Koefs[7] = 1.5 gives 50 and selects ultimatum_gold50.
                int gold = (int)System.Math.Round(SocialManager.Instance.ActionData["0"].Koefs[7] * 100, 0) - 100;
                if (gold == 20)
                    BuyProductID(kProductIDUltimatum_gold20);
                else if (gold == 50)
                    BuyProductID(kProductIDUltimatum_gold50);
                else
                    BuyProductID(kProductIDUltimatum);
            }
            else if (SocialManager.Instance.ActionData["0"].Code == "102")
            {
                // Example: Koefs[7] = 0.3 gives 100 - 30 = 70 and selects ultimatum_price70.
                int price = 100 - (int)(SocialManager.Instance.ActionData["0"].Koefs[7] * 100); ;
                if (price == 20)
                    BuyProductID(kProductIDUltimatum_price20);
                else if (price == 50)
                    BuyProductID(kProductIDUltimatum_price50);
                else if (price == 70)
                    BuyProductID(kProductIDUltimatum_price70);
                else
                    BuyProductID(kProductIDUltimatum);
            }
            else
            {
                BuyProductID(kProductIDUltimatum);
            }
        }

        /// <summary>
        /// Reads Koefs[8]; the discount path accepts only "102" and offers 20, 50 and 60.
        /// </summary>
        public void BuyReliableOption(string lot_)
        {
            lot = lot_;

            if (SocialManager.Instance.ActionData["0"].Code == "105")
            {
                int gold = (int)System.Math.Round(SocialManager.Instance.ActionData["0"].Koefs[8] * 100, 0) - 100;
                if (gold == 20)
                    BuyProductID(kProductIDReliableOption_gold20);
                else if (gold == 50)
                    BuyProductID(kProductIDReliableOption_gold50);
                else
                    BuyProductID(kProductIDReliableOption);
            }
            else if (SocialManager.Instance.ActionData["0"].Code == "102")
            {
                // Example: Koefs[8] = 0.4 gives 60 and selects reliable_option_price60.
                int price = 100 - (int)(SocialManager.Instance.ActionData["0"].Koefs[8] * 100); ;
                if (price == 20)
                    BuyProductID(kProductIDReliableOption_price20);
                else if (price == 50)
                    BuyProductID(kProductIDReliableOption_price50);
                else if (price == 60)
                    BuyProductID(kProductIDReliableOption_price60);
                else
                    BuyProductID(kProductIDReliableOption);
            }
            else
            {
                BuyProductID(kProductIDReliableOption);
            }
        }

        /// <summary>
        /// Reads Koefs[9]; bonus on "105", discounts of 20 or 50 on "102", base product otherwise.
        /// </summary>
        public void BuySensibleApproach(string lot_)
        {
            lot = lot_;

            if (SocialManager.Instance.ActionData["0"].Code == "105")
            {
                int gold = (int)System.Math.Round(SocialManager.Instance.ActionData["0"].Koefs[9] * 100, 0) - 100;
                if (gold == 20)
                    BuyProductID(kProductIDSensibleApproach_gold20);
                else if (gold == 50)
                    BuyProductID(kProductIDSensibleApproach_gold50);
                else
                    BuyProductID(kProductIDSensibleApproach);
            }
            else if (SocialManager.Instance.ActionData["0"].Code == "102")
            {
                // Example: Koefs[9] = 0.8 gives 20 and selects sensible_approach_price20.
                int price = 100 - (int)(SocialManager.Instance.ActionData["0"].Koefs[9] * 100); ;
                if (price == 20)
                    BuyProductID(kProductIDSensibleApproach_price20);
                else if (price == 50)
                    BuyProductID(kProductIDSensibleApproach_price50);
                else
                    BuyProductID(kProductIDSensibleApproach);
            }
            else
            {
                BuyProductID(kProductIDSensibleApproach);
            }
        }

        /// <summary>
        /// Reads Koefs[10]; the discount path accepts only "102" and offers 20, 40 and 50.
        /// </summary>
        public void BuyStandardSet(string lot_)
        {
            lot = lot_;

            if (SocialManager.Instance.ActionData["0"].Code == "105")
            {
                int gold = (int)System.Math.Round(SocialManager.Instance.ActionData["0"].Koefs[10] * 100, 0) - 100;
                if (gold == 20)
                    BuyProductID(kProductIDStandardSet_gold20);
                else if (gold == 50)
                    BuyProductID(kProductIDStandardSet_gold50);
                else
                    BuyProductID(kProductIDStandardSet);
            }
            else if (SocialManager.Instance.ActionData["0"].Code == "102")
            {
                // A value matching none of 20, 40 or 50 buys standard_set at full price.
                int price = 100 - (int)(SocialManager.Instance.ActionData["0"].Koefs[10] * 100); ;
                if (price == 20)
                    BuyProductID(kProductIDStandardSet_price20);
                else if (price == 40)
                    BuyProductID(kProductIDStandardSet_price40);
                else if (price == 50)
                    BuyProductID(kProductIDStandardSet_price50);
                else
                    BuyProductID(kProductIDStandardSet);
            }
            else
            {
                BuyProductID(kProductIDStandardSet);
            }
        }

        /// <summary>
        /// Reads Koefs[11]; the discount path accepts only "102" and offers 20, 30 and 50.
        /// </summary>
        public void BuyNewbieSet(string lot_)
        {
            lot = lot_;

            if (SocialManager.Instance.ActionData["0"].Code == "105")
            {
                int gold = (int)System.Math.Round(SocialManager.Instance.ActionData["0"].Koefs[11] * 100, 0) - 100;
                if (gold == 20)
                    BuyProductID(kProductIDNewbieSet_gold20);
                else if (gold == 50)
                    BuyProductID(kProductIDNewbieSet_gold50);
                else
                    BuyProductID(kProductIDNewbieSet);
            }
            else if (SocialManager.Instance.ActionData["0"].Code == "102")
            {
                // Example: Koefs[11] = 0.5 gives 50 and selects newbie_set_price50.
                int price = 100 - (int)(SocialManager.Instance.ActionData["0"].Koefs[11] * 100); ;
                if (price == 20)
                    BuyProductID(kProductIDNewbieSet_price20);
                else if (price == 30)
                    BuyProductID(kProductIDNewbieSet_price30);
                else if (price == 50)
                    BuyProductID(kProductIDNewbieSet_price50);
                else
                    BuyProductID(kProductIDNewbieSet);
            }
            else
            {
                BuyProductID(kProductIDNewbieSet);
            }
        }

        /// <summary>
        /// Every Buy method ends here. Failures are only logged, with no return value or callback
        /// to the caller, so UI code gets no signal when the store is not ready or the product is
        /// unknown.
        /// </summary>
        void BuyProductID(string productId)
        {
            // If Purchasing has been initialized ...
            if (IsInitialized())
            {
                // ... look up the Product reference with the general product identifier and the Purchasing 
                // system's products collection.
                Product product = m_StoreController.products.WithID(productId);

                // If the look up found a product for this device's store and that product is ready to be sold ... 
                if (product != null && product.availableToPurchase)
                {
                    // The ID logged is the general definition ID, not the store-specific one.
                    Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                    // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
                    // asynchronously.
                    m_StoreController.InitiatePurchase(product);
                }
                else {
                    // A null product (ID not registered or not returned by the store) and a
                    // product that is not available to purchase produce this same message.
                    Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                }
            }
            // Otherwise ...
            else
            {
                // ... report the product look-up failure situation  
                Debug.Log("BuyProductID FAIL. Not initialized.");
            }
        }


        // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
        // Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
        public void RestorePurchases()
        {
            // If Purchasing has not yet been set up ...
            if (!IsInitialized())
            {
                // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
                Debug.Log("RestorePurchases FAIL. Not initialized.");
                // Nothing is queued for later; the caller must call RestorePurchases again after
                // initialization completes.
                return;
            }

            // If we are running on an Apple device ... 
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
            {
                // ... begin restoring purchases
                Debug.Log("RestorePurchases started ...");

                // Fetch the Apple store-specific subsystem.
                var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
                // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
                // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
                apple.RestoreTransactions((result) => {
                    // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                    // no purchases are available to be restored.
                    Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
                });
            }
            // Otherwise ...
            else
            {
                // We are not running on an Apple device. No work is necessary to restore purchases.
                Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            }
        }



        //  
        // --- IStoreListener
        //

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            // Purchasing has succeeded initializing. Collect our Purchasing references.

            // Overall Purchasing system, configured with products for this application.
            m_StoreController = controller;
            // Store specific subsystem, for accessing device-specific store features.
            m_StoreExtensionProvider = extensions;
        }


        /// <summary>
        /// The static references stay null, so later Buy calls log "Not initialized" and the next
        /// Purchaser.Start attempts initialization again.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
            Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        }


        /// <summary>
        /// The first branch whose IDs match decides the handling. Gold and bundle families grant
        /// through SocialManager.BuyGold and report analytics only when lot is not empty; the other
        /// branches only log. Every path returns Complete, so the store is never asked to redeliver
        /// a purchase.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {          
            // String.Equals with StringComparison.Ordinal compares exact characters, so an ID
            // differing only in case goes to the unrecognized branch; this product is only logged.
            if (String.Equals(args.purchasedProduct.definition.id, kProductIDConsumable, StringComparison.Ordinal))
            {
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            }
            else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold1600, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDGold1600_price20, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDGold1600_price50, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDGold1600_gold20, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDGold1600_gold50, StringComparison.Ordinal))
            {
                // The PASS log is written for a matched family even when lot turns out empty and
                // nothing is granted.
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                // An empty lot skips both the grant and the analytics for this purchase, while the
                // method still returns Complete.
                if (lot != string.Empty)
                {
                    // The lot, the store's transaction ID and the receipt go to
                    // SocialManager.BuyGold together; the same call grants every family in this
                    // method, including ad removal.
                    SocialManager.Instance.BuyGold(lot, args.purchasedProduct.transactionID, args.purchasedProduct.receipt);

                    // nameSet labels the purchase in analytics. Discount variants report the base
                    // amount 1500 with the sale flag set; bonus variants report 1500 × 1.2 = 1800
                    // and 1500 × 1.5 = 2250.
                    string nameSet = "1500 gold";

                    // Analytics
                    if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold1600, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet, 1500);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold1600_price20, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - discount 20%", 1500, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold1600_price50, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - discount 50%", 1500, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold1600_gold20, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - +20% to gold", 1800, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold1600_gold50, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - +50% to gold", 2250, true);
                }
            }
            else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold760, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDGold760_price20, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDGold760_price50, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDGold760_gold20, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDGold760_gold50, StringComparison.Ordinal))
            {
                // Same handling for the 760 family, labelled "600 gold" with analytics amounts
                // 600, 720 and 900.
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                if (lot != string.Empty)
                {
                    SocialManager.Instance.BuyGold(lot, args.purchasedProduct.transactionID, args.purchasedProduct.receipt);

                    string nameSet = "600 gold";

                    // Analytics
                    if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold760, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet, 600);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold760_price20, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - discount 20%", 600, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold760_price50, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - discount 50%", 600, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold760_gold20, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - +20% to gold", 720, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold760_gold50, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - +50% to gold", 900, true);
                }
            }
            else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold240, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDGold240_price20, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDGold240_price50, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDGold240_gold20, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDGold240_gold50, StringComparison.Ordinal))
            {
                // The 240 family is labelled "200 gold" and reports 200 for base and discounts,
                // 240 for +20% and 300 for +50%.
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                if (lot != string.Empty)
                {
                    SocialManager.Instance.BuyGold(lot, args.purchasedProduct.transactionID, args.purchasedProduct.receipt);

                    string nameSet = "200 gold";

                    // Analytics
                    if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold240, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet, 200);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold240_price20, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - discount 20%", 200, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold240_price50, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - discount 50%", 200, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold240_gold20, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - +20% to gold", 240, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold240_gold50, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - +50% to gold", 300, true);
                }
            }
            else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold120, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDGold120_price20, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDGold120_price50, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDGold120_price60, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDGold120_price80, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDGold120_gold20, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDGold120_gold50, StringComparison.Ordinal))
            {
                // The 120 family adds 60 and 80 percent discounts; every discount reports the base
                // 60 gold, while bonuses report 72 and 90.
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                if (lot != string.Empty)
                {
                    SocialManager.Instance.BuyGold(lot, args.purchasedProduct.transactionID, args.purchasedProduct.receipt);

                    // Each discount level gets its own suffix in the label, so analytics can tell
                    // the four discounts apart.
                    string nameSet = "60 gold";

                    // Analytics
                    if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold120, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet, 60);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold120_price20, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - discount 20%", 60, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold120_price50, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - discount 50%", 60, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold120_price60, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - discount 60%", 60, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold120_price80, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - discount 80%", 60, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold120_gold20, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - +20% to gold", 72, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold120_gold50, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - +50% to gold", 90, true);
                }
            }
            else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold50, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDGold50_price20, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDGold50_price50, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDGold50_gold20, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDGold50_gold50, StringComparison.Ordinal))
            {
                // The 50 family is labelled "20 gold": 20 for base and discounts, 24 for +20% (20
                // × 1.2) and 30 for +50% (20 × 1.5).
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                if (lot != string.Empty)
                {
                    SocialManager.Instance.BuyGold(lot, args.purchasedProduct.transactionID, args.purchasedProduct.receipt);

                    string nameSet = "20 gold";

                    // Analytics
                    if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold50, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet, 20);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold50_price20, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - discount 20%", 20, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold50_price50, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - discount 50%", 20, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold50_gold20, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - +20% to gold", 24, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGold50_gold50, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - +50% to gold", 30, true);
                }
            }
            else if (String.Equals(args.purchasedProduct.definition.id, kProductIDAdDelete, StringComparison.Ordinal))
            {
                // Ad removal changes local state as well as granting through SocialManager.
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                if (lot != string.Empty)
                {
                    // The ad_delete key set to 1 is the only record of ad removal written here;
                    // other code is expected to read it to suppress ads.
                    ZPlayerPrefs.SetInt("ad_delete", 1);
                    // GameObject.Find sees only active objects, so BuyButton7 must exist and be
                    // active in the scene when the purchase completes; its UIButton is disabled to
                    // stop a repeat purchase.
                    GameObject.Find("BuyButton7").GetComponent<UIButton>().isEnabled = false;
                    GameObject.Find("BuyButton7").GetComponent<Animator>().StopRecording();
                    // Called after the local changes, with the same arguments the gold families
                    // pass.
                    SocialManager.Instance.BuyGold(lot, args.purchasedProduct.transactionID, args.purchasedProduct.receipt);

                    // No gold amount is passed, and the label "Ads Delete" is what makes
                    // PurchaseAnalytics skip the currency accrual.
                    PurchaseAnalytics(args, "Ads Delete");
                }
            }
            else if (String.Equals(args.purchasedProduct.definition.id, kProductIDUltimatum, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDUltimatum_price20, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDUltimatum_price50, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDUltimatum_price70, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDUltimatum_gold20, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDUltimatum_gold50, StringComparison.Ordinal))
            {
                // Ultimatum reports 1350 gold for base and discounts, 1620 for +20% and 2025 for
                // +50%.
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                if (lot != string.Empty)
                {
                    SocialManager.Instance.BuyGold(lot, args.purchasedProduct.transactionID, args.purchasedProduct.receipt);

                    string nameSet = "Ultimatum";

                    // Analytics
                    if (String.Equals(args.purchasedProduct.definition.id, kProductIDUltimatum, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet, 1350);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDUltimatum_price20, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - discount 20%", 1350, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDUltimatum_price50, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - discount 50%", 1350, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDUltimatum_price70, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - discount 70%", 1350, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDUltimatum_gold20, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - +20% to gold", 1620, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDUltimatum_gold50, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - +50% to gold", 2025, true);
                }
            }
            else if (String.Equals(args.purchasedProduct.definition.id, kProductIDReliableOption, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDReliableOption_price20, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDReliableOption_price50, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDReliableOption_price60, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDReliableOption_gold20, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDReliableOption_gold50, StringComparison.Ordinal))
            {
                // Reliable Option reports 550 for base and its three discounts, 660 for +20% and
                // 825 for +50%.
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                if (lot != string.Empty)
                {
                    SocialManager.Instance.BuyGold(lot, args.purchasedProduct.transactionID, args.purchasedProduct.receipt);

                    string nameSet = "Reliable Option";

                    // Analytics
                    if (String.Equals(args.purchasedProduct.definition.id, kProductIDReliableOption, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet, 550);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDReliableOption_price20, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - discount 20%", 550, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDReliableOption_price50, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - discount 50%", 550, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDReliableOption_price60, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - discount 60%", 550, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDReliableOption_gold20, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - +20% to gold", 660, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDReliableOption_gold50, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - +50% to gold", 825, true);
                }
            }
            else if (String.Equals(args.purchasedProduct.definition.id, kProductIDSensibleApproach, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDSensibleApproach_price20, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDSensibleApproach_price50, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDSensibleApproach_gold20, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDSensibleApproach_gold50, StringComparison.Ordinal))
            {
                // Sensible Approach reports 150, 180 and 225.
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                if (lot != string.Empty)
                {
                    SocialManager.Instance.BuyGold(lot, args.purchasedProduct.transactionID, args.purchasedProduct.receipt);

                    string nameSet = "Sensible Approach";

                    // Analytics
                    if (String.Equals(args.purchasedProduct.definition.id, kProductIDSensibleApproach, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet, 150);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDSensibleApproach_price20, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - discount 20%", 150, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDSensibleApproach_price50, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - discount 50%", 150, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDSensibleApproach_gold20, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - +20% to gold", 180, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDSensibleApproach_gold50, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - +50% to gold", 225, true);
                }
            }
            else if (String.Equals(args.purchasedProduct.definition.id, kProductIDStandardSet, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDStandardSet_price20, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDStandardSet_price40, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDStandardSet_price50, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDStandardSet_gold20, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDStandardSet_gold50, StringComparison.Ordinal))
            {
                // Standard Set reports 50 for base and discounts of 20, 40 and 50, then 60 and 75
                // for the bonuses.
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                if (lot != string.Empty)
                {
                    SocialManager.Instance.BuyGold(lot, args.purchasedProduct.transactionID, args.purchasedProduct.receipt);

                    string nameSet = "Standard Set";

                    // Analytics
                    if (String.Equals(args.purchasedProduct.definition.id, kProductIDStandardSet, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet, 50);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDStandardSet_price20, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - discount 20%", 50, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDStandardSet_price40, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - discount 40%", 50, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDStandardSet_price50, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - discount 50%", 50, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDStandardSet_gold20, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - +20% to gold", 60, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDStandardSet_gold50, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - +50% to gold", 75, true);
                }
            }
            else if (String.Equals(args.purchasedProduct.definition.id, kProductIDNewbieSet, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDNewbieSet_price20, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDNewbieSet_price30, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDNewbieSet_price50, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDNewbieSet_gold20, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDNewbieSet_gold50, StringComparison.Ordinal))
            {
                // Newbie Set reports 25 for base and discounts and 30 for +20%; +50% gives 25 ×
                // 1.5 = 37.5, which is passed as 38.
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                if (lot != string.Empty)
                {
                    SocialManager.Instance.BuyGold(lot, args.purchasedProduct.transactionID, args.purchasedProduct.receipt);

                    string nameSet = "Newbie Set";

                    // Analytics
                    if (String.Equals(args.purchasedProduct.definition.id, kProductIDNewbieSet, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet, 25);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDNewbieSet_price20, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - discount 20%", 25, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDNewbieSet_price30, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - discount 30%", 25, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDNewbieSet_price50, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - discount 50%", 25, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDNewbieSet_gold20, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - +20% to gold", 30, true);
                    else if (String.Equals(args.purchasedProduct.definition.id, kProductIDNewbieSet_gold50, StringComparison.Ordinal))
                        PurchaseAnalytics(args, nameSet + " - +50% to gold", 38, true);
                }
            }
            else if (String.Equals(args.purchasedProduct.definition.id, kProductIDNonConsumable, StringComparison.Ordinal))
            {
                // The non-consumable and the subscription are only logged; no reward or analytics
                // is tied to them.
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            }
            else if (String.Equals(args.purchasedProduct.definition.id, kProductIDSubscription, StringComparison.Ordinal))
            {
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            }
            else
            {
                // The platform test product and any ID not listed above end here and are still
                // returned as Complete.
                Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
            }

            // Return a flag indicating whether this product has completely been received, or if the application needs 
            // to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
            // saving purchased products to the cloud, and when that save is delayed. 
            return PurchaseProcessingResult.Complete;
        }

        /// <summary>
        /// Sends one purchase to three sinks: a DevToDev real payment, the DevtodevSolitaire
        /// component found in Start, and a Facebook purchase event. gold defaults to 0 and sale to
        /// false, so a plain call reports a full-price purchase with no currency.
        /// </summary>
        private void PurchaseAnalytics(PurchaseEventArgs args, string name, int gold = 0, bool sale = false)
        {
            // localizedPrice is cast to float for the DevToDev call, and the same transaction ID
            // that went to SocialManager is reused here.
            DevToDev.Analytics.RealPayment(
                args.purchasedProduct.transactionID,
                (float)args.purchasedProduct.metadata.localizedPrice,
                name,
                args.purchasedProduct.metadata.isoCurrencyCode);

            // The sale flag is true for every discount and bonus variant and false for base lots
            // and ad removal.
            analytics.Purchase(sale, name);

            // This exact string is the one ProcessPurchase passes for ad removal; changing the
            // label there makes this method record a 0-gold accrual instead of skipping it.
            if (name != "Ads Delete")
            {
                DevToDev.Analytics.CurrencyAccrual(
                gold,
                "Gold",
                DevToDev.AccrualType.Purchased
                );            }

            // Built fresh for each call and passed only to the Facebook event.
            var param = new Dictionary<string, object>();
            // The key is the product label itself, so each label becomes its own parameter name
            // with the same text as value.
            param[name] = name;
            param["transactionID"] = args.purchasedProduct.transactionID;

            // Reports the same localized price and currency code as the DevToDev payment above.
            Facebook.Unity.FB.LogPurchase((float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode, param);
        }


        /// <summary>
        /// Logs the store-specific ID, unlike the other logs, which use the general ID; nothing is
        /// retried and lot is left as it is.
        /// </summary>
        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
            // this reason with the user to guide their troubleshooting actions.
            Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        }
    }
}
