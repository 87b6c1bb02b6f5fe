/*
 * Runs a fortune-wheel window. On enable it turns the wheel to a random sector and shows the buy
 * and video buttons. Paying gold (confirmed by the "GoldData_wheel_success" event) or choosing the
 * video reveals the spin button. Spin starts WheelRoutine, which speeds the wheel up, waits for
 * Stop to set the stopped flag, picks a reward sector and slows the wheel onto it, then applies
 * the reward through SocialManager and opens the reward window. The spin counter in SocialManager,
 * compared with NUM_SPIN_WHEEL, decides between free and paid spins and which counter label is
 * shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpinWheel : MonoBehaviour
{
    public GameObject wndShop;
    public GameObject wndReward;

    public GameObject spinButton;
    public GameObject stopButton;
    public GameObject buyButton;
    public GameObject videoButton;
    public GameObject freeCounter;
    public GameObject seedCounter;

    public GameObject locker;
    public Transform wheel;
    public Animator cursor;
    public float speed = 45;
    public int spinCost = 30;
    public static int _spinCost;
    public static string lastReward = string.Empty;

    int target;
    float target_angle;
    float current_angle;
    float intrigue;
    bool stopped;
    DevtodevSolitaire analytics;


    void Awake()
    {
        // The cursor animator stays paused here; Update sets its speed every frame from the wheel
        // angle.
        cursor.speed = 0f;
        _spinCost = spinCost;
    }

    void Start()
    {
        if (!SocialManager.Instance.IsConnection()){
            StartCoroutine(ShowMsg());
        }

        analytics = GameObject.Find("[devtodev_initialize]").GetComponent<DevtodevSolitaire>();
    }

    //Обновление счетчиков
    void UpdateCounters()
    {
        freeCounter.SetActive(false);
        seedCounter.SetActive(false);

        // The video button is enabled only when there is a connection and free spins remain.
        if (SocialManager.Instance.IsConnection() & SocialManager.Instance.counter_spin_wheel < SocialManager.Instance.NUM_SPIN_WHEEL)
        {
            videoButton.GetComponent<UIButton>().isEnabled = true;
        }
        else
        {
            videoButton.GetComponent<UIButton>().isEnabled = false;
        }

        if (SocialManager.Instance.counter_spin_wheel < SocialManager.Instance.NUM_SPIN_WHEEL)
        {
            freeCounter.SetActive(true);
        }
        else
        {
            seedCounter.SetActive(true);
            // The paid-spin price replaces the "{price}" placeholder in the localized text.
            seedCounter.GetComponent<UILabel>().text = Localization.Get("PaidSpin").Replace("{price}", SocialManager.Instance.spin_price.ToString());
        }

    }

    void OnEnable()
    {
        // This subscription is paired with the one removed in OnDisable, so BuySpinWheelDone runs
        // only while the window is active.
        EventManager.StartListening("GoldData_wheel_success", BuySpinWheelDone);
        StopAllCoroutines();

        // Random.Range with int arguments excludes 8, so the wheel starts at one of eight
        // sector-aligned angles from 0 to 315 degrees.
        wheel.localRotation = Quaternion.Euler(0, 0, 45 * Random.Range(0, 8));
        spinButton.SetActive(false);
        if (SocialManager.Instance.IsConnection())buyButton.SetActive(true);
        videoButton.SetActive(true);
        stopButton.SetActive(false);
        stopButton.transform.localScale = Vector3.one;
        locker.SetActive(false);

        UpdateCounters();
        SocialManager.Instance.RestartDate();
                
    }

    void OnDisable(){
        EventManager.StopListening("GoldData_wheel_success", BuySpinWheelDone);
    }


    public void BuySpinWheel()
    {
        // Gold is only checked here; the purchase itself goes through GoldData, whose success
        // event calls BuySpinWheelDone.
        if (SocialManager.Instance.gold >= SocialManager.Instance.spin_price)
        {
            SocialManager.Instance.GoldData("buy_spin_wheel");
            analytics.WheelOfFortuneBuy();
        }
        else
        {
            GameManager.Instance.AddWindow(wndShop, true);
        }
    }


    void BuySpinWheelDone()
    {
        //Обнулять счетчик
        SocialManager.Instance.SaveCounterSpinWheel(0);
        spinButton.SetActive(true);
        buyButton.SetActive(false);
        videoButton.SetActive(false);
        UpdateCounters();

    }

    // нажать ПВ
    public void VideoButton()
    {
        // The spin button appears as soon as the video is requested, without waiting for the
        // video's result.
        if (SocialManager.Instance.counter_spin_wheel < SocialManager.Instance.NUM_SPIN_WHEEL)
        {
            AdManager.Instance.ShowRewardedVideoFortuneWheell();
            spinButton.SetActive(true);
            buyButton.SetActive(false);
            videoButton.SetActive(false);
        }
    }




    IEnumerator WheelRoutine()
    {
        //Сколько раз крутилась рулетка
        if (SocialManager.Instance.counter_spin_wheel < SocialManager.Instance.NUM_SPIN_WHEEL) 
        {
            // The counter is raised only while it is below the limit, so it never goes past
            // NUM_SPIN_WHEEL.
            SocialManager.Instance.SaveCounterSpinWheel(SocialManager.Instance.counter_spin_wheel + 1);
        }

        locker.SetActive(true);

        Animation anim = spinButton.GetComponent<Animation>();
        anim.Play("SWButtonHide");
        while (anim.isPlaying) yield return 0;
        spinButton.SetActive(false);

        speed = 0;

        // The wheel speeds up by 90 degrees per second each second until it reaches 200, which
        // takes about 2.2 seconds. A negative z rotation turns it clockwise.
        while (speed < 200)
        {
            speed = Mathf.MoveTowards(speed, 200, Time.deltaTime * 90);
            wheel.Rotate(0, 0, -speed * Time.deltaTime);
            yield return 0;
        }

        stopButton.SetActive(true);
        anim = stopButton.GetComponent<Animation>();
        anim.Play("SWButtonShow");
        locker.SetActive(false);
        UpdateCounters();

        while (!stopped)
        {
            wheel.Rotate(0, 0, -speed * Time.deltaTime);
            yield return 0;
        }

        anim.Play("SWButtonHide");

        // The int range gives 0 to 99, so rnd equals 1 one time in a hundred. That case picks from
        // the first five entries of percent_1; every other case picks from the first three entries
        // of percent_99.
        int rnd = Random.Range(0, 100);
        if (rnd == 1)
        {
            target = SocialManager.Instance.percent_1[Random.Range(0, 5)];
        }
        else
        {
            target = SocialManager.Instance.percent_99[Random.Range(0, 3)];
        }

        // For example, target 2 gives 90 - 360 = -270, then -1350 after the next line. Since
        // current_angle starts in [0, 360), the wheel always makes more than three extra turns.
        target_angle = target * 45 - 360;
        intrigue = 0;

        target_angle -= 360 * 3;

        current_angle = wheel.eulerAngles.z;

        while (intrigue != 0 || current_angle != target_angle + intrigue)
        {
            // The target speed is the remaining distance divided by 3, plus 2, capped at 200. With
            // 30 degrees left this gives 12 degrees per second. The +2 keeps the wheel moving
            // until MoveTowards lands exactly on the target.
            speed = Mathf.MoveTowards(speed, Mathf.Min(200, Mathf.Abs(current_angle - intrigue - target_angle) / 3 + 2), Time.deltaTime * 2 * (Mathf.Abs(speed) + 5));
            current_angle = Mathf.MoveTowards(current_angle, target_angle + intrigue, speed * Time.deltaTime);
            wheel.eulerAngles = Vector3.forward * current_angle;

            if (current_angle == target_angle + intrigue)
            {
                intrigue = 0;
            }
            yield return 0;
        }


        stopButton.SetActive(false);
        UpdateCounters();

        SocialManager.Instance.reward_index = target;
        //Analytics

        if (SocialManager.Instance.counter_spin_wheel == 1)
        {
            analytics.WheelOfFortuneStart("free");
        }
        else
        {
            analytics.WheelOfFortuneStart(SocialManager.Instance.spin_price.ToString()  + " gold bars");
        }

        // A free-spin lot resets the counter, so the next spin counts as free again; any other lot
        // is handed to WheelData.
        if (SocialManager.Instance.wheel_lot[target] == "wheel_free_spin") {
            SocialManager.Instance.SaveCounterSpinWheel(0);
        } 
        else {
            SocialManager.Instance.WheelData(SocialManager.Instance.wheel_lot[target]);
        }


        cursor.SetBool("Play", false);
        GameManager.Instance.AddWindow(wndReward, false);
        gameObject.GetComponent<WindowAnimation>().CloseWindow();

    }

    void Update() {
        // For example, z = 100 gives 100 % 45 = 10, so the speed is 1 - 10/45 ≈ 0.78. The cursor
        // runs at full speed at each sector edge and slows as the wheel nears the next one.
        cursor.speed=(1-wheel.eulerAngles.z%45/45);
        // Escape closes the window only when no second popup and no shop is open.
        if (Input.GetKeyDown(KeyCode.Escape) && this.gameObject != null & GameManager.is_second_popup==false & GameManager.is_shop == false) {
            this.ExitWindow();
        }
    }

    public void Spin()
    {
        // The coroutine runs until its first yield before stopped is cleared; it yields before
        // reading stopped, so the order is harmless.
        StartCoroutine(WheelRoutine());
        stopped = false;
        cursor.SetBool("Play", true);
    }

    public void Stop()
    {
        // Only sets the flag; WheelRoutine checks it each frame before it begins slowing down.
        stopped = true;
    }


    IEnumerator ShowMsg()
    {
        yield return new WaitForSeconds(0.5f);
		SocialManager.Instance.ServicesMessage("error_intenet");
    }



    public void ExitWindow()
    {
        gameObject.GetComponent<WindowAnimation>().CloseWindow();
    }

}
