/*
 * Simulates a drag-race car's straight-line motion each frame and drives its visuals, sound and
 * HUD from the result. Update runs a fixed chain: automatic shifting and AI nitro, gear ratio
 * lookup, nitro drain, input, drive force, then UpdateEngine. UpdateEngine turns force into
 * acceleration, velocity, a scaled rpm, traction control and distance, and the needle, texts,
 * audio, timers, wheels and smoke are refreshed after it. Gear changes are coroutines that hold
 * changingGear, which cuts throttle until the shift delay ends, and the shift score feeds back
 * into power and shift time through bonusValue. UpdateUpgrades or UpdateEnemyUpgrades must run
 * before racing or Simulate, because the upgraded mass, power, grip and gearbox speed feed every
 * step, and InitGameFeatures must run before Update uses the audio sources.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class Engine : MonoBehaviour {

    public Color baseColor;
    public Color glossColor;
    public Color glossColor2;
    /// <summary>
    /// Used as the alpha of the chasis/gloss2 sprite in UpdateCarColors; matt below plays the same
    /// part for chasis/gloss.
    /// </summary>
    public float shinese;

    public float matt;

    public ColorType colorType;

    public bool AI;
    public int price = 1000;
    public float wheel_r = 0.34f; 
    public float acc = 4;// m/s2
    /// <summary>
    /// Scaled engine speed, not revolutions per minute: ValueToRPM maps it as value*500-500, so 3
    /// means 1000 RPM.
    /// </summary>
    public float rpm = 3; //krr
    /// <summary>
    /// Final drive multiplier applied on top of xG, both in CalculateRPM and in UpdateForce.
    /// </summary>
    public float xD = 3.44f; //pogonski broj
    public float maxRPM = 7800;
    /// <summary>
    /// Starting value of upgradedGrip; UpdateTractionControl compares acceleration with
    /// upgradedGrip/1000, so 2.5 becomes 0.0025.
    /// </summary>
    public float tractionTreshold = 2.5f; // max acceleration when TCS is not applied

    /// <summary>
    /// Base shift time in seconds; ChangeGear waits upgradedGearboxSpeed times bonusValue, and
    /// Simulate holds each shift for upgradedGearboxSpeed.
    /// </summary>
    public float gearboxSpeed = 0.5f;

    public float force; // N
    public float velo; // m/sec
    public float mass; // in kg
    public float torque; // Nm
    public float resist; // N
    public float drag; //N
    /// <summary>
    /// Indexed by currentGear - 1, so gear 1 uses element 0; gear 0 is neutral and gets xG 0.
    /// </summary>
    public List<float> gearRatio; 
    public Drive drive;
    public float xG; // gear
    public int currentGear;

    private bool throttle;
    private bool brake;

    public float kph;
    public Game game;

    private float speed1Time;

    /// <summary>
    /// Indices into audio, matching the order InitAudio adds the four sources.
    /// </summary>
    private int SND_ENGINE = 0;
    private int SND_HIGH_RPM = 1;
    private int SND_SKID = 2;
    private int SND_LIMITTER = 3;

    private AudioSource[] audio;

    public bool automaticGearbox = false;

    /// <summary>
    /// Set by UpdateTractionControl and read on the next frame by CalculatePhysicValues, which cuts
    /// force to 30% while it is set.
    /// </summary>
    bool tractionActive = false;

    /// <summary>
    /// Seconds since traction control last engaged; smoke fades only after 0.5 s and driven wheels
    /// stop showing spin after 0.1 s.
    /// </summary>
    float tractionInactiveDuration;

    /// <summary>
    /// Base power; nitro adds 30% of this base value, not of upgradedHP.
    /// </summary>
    public float HP = 60f;

    /// <summary>
    /// rpm eased toward the live value at a rate of 20 per second; it drives the needle and chassis
    /// tilt instead of the jittered raw rpm.
    /// </summary>
    float smoothRPM;

    public float mile = 1609.344f; //m
    public float ratio = 1f;
    public float linear = 1f;

    /// <summary>
    /// Seconds since the car last stood still; reset whenever kph is exactly 0 and copied to
    /// raceTime by Finish.
    /// </summary>
    float accTime; 

    /// <summary>
    /// 0-100 and 0-200 km/h times, formatted once when kph first crosses each mark; "---" until
    /// then.
    /// </summary>
    [HideInInspector]
    public string accTime1 = "---";
    [HideInInspector]
    public string accTime2 = "---";

    public float laneScale = 1f;

    /// <summary>
    /// Front [0] and rear [1] rim spinners; UpdateWheels uses drive to pick which ones show
    /// wheelspin.
    /// </summary>
    Rotate[] speedRotation;

    public float distance;

    /// <summary>
    /// Limiter in the scaled rpm unit, set by ResetValues: maxRPM 7800 gives (7800+500)/500 = 16.6.
    /// </summary>
    public float rpmValue;

    public Difficulty AIDifficulty = Difficulty.EASY;

    /// <summary>
    /// When set, UpdateInput holds throttle every frame and ThrottlePress/ThrottleRelease are
    /// ignored.
    /// </summary>
    public bool autoGas = false;

    /// <summary>
    /// Target shift point as a fraction of rpmValue. GetShiftingBonus doubles the distance from it,
    /// so perfectRange 0.1 covers 0.75 to 0.85, good up to 0.7-0.9 and bad up to 0.65-0.95.
    /// </summary>
    public float perfectShift = 0.8f;
    public float perfectRange = 0.1f;
    public float goodRange = 0.1f;
    public float badRange = 0.1f;

    Transform chasis;
    /// <summary>
    /// Original chassis position, so UpdateChasisMovement offsets from it instead of accumulating.
    /// </summary>
    Vector3 spawn;

    List<ParticleSystem> smoke;


    public List<CarUpgrade> engineUpgrades = new List<CarUpgrade>();

    public List<CarUpgrade> nitroUpgrades;
    public List<CarUpgrade> gearboxUpgrades;
    public List<CarUpgrade> tyresUpgrades;
    public List<CarUpgrade> weightUpgrades;

    [HideInInspector]
    public bool finished = false;

    [HideInInspector]
    public float maxSpeed;

    /// <summary>
    /// Half-widths of the random offset added to perfectShift for AI auto-shifts on easy and
    /// medium.
    /// </summary>
    private float easyRange = 0.2f;
    private float mediumRange = 0.15f;

    //editor
    public bool showMaterials;
    public bool showEngine;
    public bool showUpgrades;

    public float engineUpgradePercent = 0.1f;

    public float gearboxUpgradePercent = 0.1f;

    public float gripUpgradePercent = 0.1f;

    /// <summary>
    /// While true, Update returns at once and the car stays idle.
    /// </summary>
    public bool menu = true;

    void Awake()
    {
        // Many per-frame amounts are written for a 60 fps frame and rescaled by deltaTime*60, so
        // 60 is their baseline.
        Application.targetFrameRate = 60;

        // Also derives rpmValue, which the limiter checks and progress ratios divide by.
        ResetValues();

        InitParticles();

        speedRotation = new Rotate[2];

        // These child paths must exist; FindChild returns null otherwise and the .gameObject
        // access throws.
        speedRotation[0] = transform.FindChild("tyres_F/GameObject/rims").gameObject.GetComponent<Rotate>();
        speedRotation[1] = transform.FindChild("tyres_R/GameObject/rims").gameObject.GetComponent<Rotate>();

        nitroObj = transform.FindChild("nitro").gameObject;
        // The nitro flame stays hidden until UpdateNitro shows it.
        nitroObj.SetActive(false);

        chasis = transform.FindChild("chasis");
        spawn = chasis.localPosition;
    }

    public void InitGameFeatures()
    {
        // Sets xG for the starting gear before the first frame.
        SetXG();

        InitAudio();

        if (AI)
        {
            // AI launch offset spread shrinks with difficulty: ±0.05 easy, ±0.03 medium, ±0.01
            // hard.
            if (AIDifficulty == Difficulty.HARD)
            {
                startPrecission = UnityEngine.Random.Range(-0.01f, 0.01f);
            }
            else if (AIDifficulty == Difficulty.MEDIUM)
            {
                startPrecission = UnityEngine.Random.Range(-0.03f, 0.03f);
            }
            else if (AIDifficulty == Difficulty.EASY)
            {
                startPrecission = UnityEngine.Random.Range(-0.05f, 0.05f);
            }

            // Gear and rpm fraction at which Update fires the AI's nitro.
            AINitroStartGear = UnityEngine.Random.Range(3, 4);
            AINitroStartRpm = UnityEngine.Random.Range(0.5f, 0.85f);
        }
    }

    void InitParticles()
    {
        smoke = new List<ParticleSystem>();
     
        foreach (Transform t in transform)
        {
            // Any direct child whose name contains "smoke", in any letter case, is treated as a
            // tyre smoke emitter, starting with emission off.
            if (t.name.ToLower().Contains("smoke"))
            {
                smoke.Add(t.gameObject.GetComponent<ParticleSystem>());
                smoke[smoke.Count - 1].SetEmissionRate(0);
            }
        }
    }

    void UpdateSmoke()
    {
        for (int i = 0; i < smoke.Count; i++)
        {
            // While traction control is active, emission jumps to 100 from zero, then climbs 300
            // per second up to 200 - 30*currentGear (110 in third gear). Above that cap it holds,
            // since the fade branch needs traction to be off for more than 0.5 s.
            if (tractionActive && smoke[i].GetEmissionRate() < 200 - currentGear * 30)
            {
                if (smoke[i].GetEmissionRate() == 0)
                {
                    smoke[i].SetEmissionRate(100);
                }
                smoke[i].SetEmissionRate(smoke[i].GetEmissionRate() + 300 * Time.deltaTime);
            }
            else if (tractionInactiveDuration > 0.5f)
            {
                smoke[i].SetEmissionRate(Mathf.Max(0, smoke[i].GetEmissionRate() - 300 * Time.deltaTime));
            }
        }
    }

    void InitAudio()
    {
        // The SND indices rely on these four being the only AudioSources on the object when
        // GetComponents reads them back.
        gameObject.AddComponent<AudioSource>();
        gameObject.AddComponent<AudioSource>();
        gameObject.AddComponent<AudioSource>();
        gameObject.AddComponent<AudioSource>();

        audio = GetComponents<AudioSource>();

        audio[SND_ENGINE].clip = CommonScript.i.clipEngine1;
        audio[SND_ENGINE].loop = true;
        audio[SND_ENGINE].volume = 0;
        // Every loop starts playing silently; Update only changes volume and pitch afterwards.
        audio[SND_ENGINE].Play();

        audio[SND_SKID].clip = CommonScript.i.clipSkid;
        audio[SND_SKID].loop = true;
        audio[SND_SKID].volume = 0;
        audio[SND_SKID].Play();

        audio[SND_LIMITTER].clip = CommonScript.i.clipLimitter1;
        audio[SND_LIMITTER].loop = true;
        audio[SND_LIMITTER].volume = 0;
        audio[SND_LIMITTER].Play();

        // The high-rpm layer reuses the engine clip, with the same pitch in Update and a volume
        // that grows with rpm.
        audio[SND_HIGH_RPM].clip = CommonScript.i.clipEngine1;
        audio[SND_HIGH_RPM].loop = true;
        audio[SND_HIGH_RPM].volume = 0;
        audio[SND_HIGH_RPM].Play();
    }

    private void UpdateInput()
    {
        if (autoGas)
        {
            // Re-latched every frame, so with autoGas nothing can release the throttle.
            throttlePressed = true;
        }

        if (AI && game)
        {
            // Before the start, an AI holds throttle until rpm reaches the perfectStart fraction,
            // then lifts, so it hovers around the launch target.
            if (!game.started)
            {
                if (GetRpmProgress(rpm) < game.perfectStart)
                {
                    throttlePressed = true;
                }
                else
                {
                    throttlePressed = false;
                }
            }
        }

        // The pressed flags are copied first and only the copies are overridden below, so a held
        // button takes effect again once a shift ends.
        throttle = throttlePressed;
        brake = brakePressed;

        // After the finish, the car brakes with the throttle cut, whatever the input.
        if (finished)
        {
            throttle = false;
            brake = true;
            return;
        }

        if (changingGear)
        {
            throttle = false;
            return;
        }

        if (AI)
            return;

       
    }

    private void SetXG()
    {
        // Clamps currentGear to the top gear so the index below stays in range.
        if (currentGear > gearRatio.Count)
        {
            currentGear = gearRatio.Count;
        }

        if (currentGear > 0)
        {
            xG = gearRatio[currentGear - 1];
        }
        else
        {
            xG = 0;
        }
    }

    private void UpdateEngine()
    {
        // Neutral before the launch: rpm follows the throttle freely and the car does not move.
        if (currentGear == 0)
        {
            UpdateStartRPM();
            return;
        }
        
        // In gear, rpm is derived from road speed instead of being integrated.
        CalculateRPM();           

        // Below 1.5 (250 RPM), rpm idles at 1.5 with ±0.1 noise.
        if (rpm < 1.5f)
        {
            rpm = 1.5f + UnityEngine.Random.Range(-1f, 1f) / 10;
        }

        // Limiter: rpm is pinned near rpmValue, and acc is not added to speed.
        if (ValueToRPM(rpm) > maxRPM)
        {
            if (!AI)
            {
                game.txtGear.color = Color.red;
            }                

            rpm = rpmValue + UnityEngine.Random.Range(-1f, 1f) / 10;
            if (acc < 0)
            {
                velo = velo + acc * 0.1f;
            }
        }
        else
        {
            // Green marks the top 10% below maxRPM as the shift window, for example 7020 to 7800
            // RPM; red marks the limiter.
            if (ValueToRPM(rpm) < maxRPM && ValueToRPM(rpm) > maxRPM * 0.9f)
            {
                if (!AI)
                {
                    game.txtGear.color = Color.green;
                }
            }
            else
            {
                if (!AI)
                {
                    game.txtGear.color = Color.white;
                }
            }

            // velo grows by one tenth of the previous frame's acc; the new acc is computed just
            // after and used next frame.
            velo = velo + acc * 0.1f;
        }

        CalculatePhysicValues(Time.deltaTime);

        UpdateTractionControl(Time.deltaTime);

        if (velo + acc * 0.1f < 0)
        {
            velo = 0;
        }

        // m/s to km/h.
        kph = velo * 3.6f;

        // Distance integrates real frame time, unlike acc, which is scaled to the 60 fps baseline.
        distance += velo * Time.deltaTime;

        UpdateChasisMovement();
    }

    private void UpdateStartRPM()
    {
        if (throttle)
        {
            // 0.5 per 60 fps frame, or 30 scaled units (15000 RPM) per second; releasing drops it
            // half as fast.
            rpm += 0.5f * (Time.deltaTime * 60);
        }
        else
        {
            if (rpm > 0)
            {
                rpm -= 0.25f * (Time.deltaTime * 60);
            }
        }

        if (rpm < 1.5f)
        {
            rpm = 1.5f + UnityEngine.Random.Range(-1f, 1f) / 10;
        }

        if (ValueToRPM(rpm) > maxRPM)
        {
            rpm = rpmValue + UnityEngine.Random.Range(-1f, 1f) / 10;
            if (!AI)
            {
                game.txtGear.color = Color.red;
            }                
        }
        else
        {
            if (ValueToRPM(rpm) < maxRPM && ValueToRPM(rpm) > maxRPM * 0.9f)
            {
                if (!AI)
                {
                    game.txtGear.color = Color.green;
                }
            }
            else
            {
                if (!AI)
                {
                    game.txtGear.color = Color.white;
                }
            }
        }
    }

    private void CalculatePhysicValues(float step)
    {
        // Uses the traction state from the previous UpdateTractionControl call, which runs after
        // this method.
        if (tractionActive)
        {
            force = force * 0.3f;
        }

        // Rolling resistance is 3% of weight, and drag is 0.2·v²; for example, 1200 kg gives about
        // 353 N, and 30 m/s gives 180 N.
        resist = 0.03f * (9.81f * upgradedMass);
        drag = velo * velo * 0.2f;
        // Net acceleration scaled by step*60: at 60 fps it equals force over mass, and at the 1/30
        // s simulation step it doubles.
        acc = (force - resist - drag) / upgradedMass * (step * 60);

        // Above first gear, and outside a shift or the finish, acc is floored at 0.05 so the car
        // keeps gaining speed.
        if(!changingGear)
        {
            if (currentGear > 1)
            {
                if (!finished)
                {
                    if (acc < 0.05f)
                    {
                        acc = 0.05f;
                    }
                }
            }
        }

        // Cubic torque curve over the scaled rpm, stored for UpdateForce on the next frame; at rpm
        // 6 it gives 49.6 - 338.5 + 707.9 - 90.5 ≈ 328.6.
        torque = 0.2298f * rpm * rpm * rpm - 9.4027f * rpm * rpm + 117.99f * rpm - 90.515f;

        // Clamps acc at zero, so this step never lowers velocity.
        if (acc < 0)
        {
            acc = 0;
        }
    }

    private void CalculateRPM()
    {
        // rpm is in the same scaled unit as rpmValue: wheel rad/s times overall ratio gives engine
        // rad/s, times 60 over 2π gives RPM, divided by 500. Example: 10 m/s, r 0.34, xG 3, xD
        // 3.44 gives about 5.8 in this unit.
        rpm = ((velo / wheel_r) * xG * xD * 60 / 6.2831f) / 500;
    }

    private void UpdateTractionControl(float step)
    {
        // Unscaled net acceleration, independent of frame step; with grip 2.5, control engages
        // once (force - resist - drag)/mass exceeds 0.0025.
        float accCalc = (force - resist - drag) / upgradedMass;

        if (accCalc > upgradedGrip/1000)
        {
            tractionActive = true;
            // Cuts this frame's acc by 30%, and next frame's force to 30% through
            // CalculatePhysicValues.
            acc = acc * 0.7f;
            tractionInactiveDuration = 0;
        }
        else
        {
            tractionActive = false;
            tractionInactiveDuration += step;
        }
    }

    private void UpdateChasisMovement()
    {
        float angle = 1.5f;
        // Tilt shrinks as rpm rises: 1.5 degrees at zero rpm and 0 at rpmValue; half of rpmValue
        // gives 0.75 degrees and lowers the chassis by 3.75 from spawn.
        float z = angle - (smoothRPM / rpmValue * angle);

        chasis.eulerAngles = new Vector3(0, 0, z);

        chasis.localPosition = new Vector3(chasis.localPosition.x, spawn.y - z * 5, chasis.localPosition.z);
    }

    private void UpdateAutomaticGearbox()
    {
        if (finished)
            return;

        if (changingGear || currentGear == 0)
            return;

        // Upshifts once progress reaches perfectShift plus the current AI offset; a new offset is
        // drawn just before the shift, so it applies to the next one.
        if (GetRpmProgress(rpm) >= perfectShift + shiftPrecision && currentGear < gearRatio.Count)
        {
            UpdateShiftPrecision();
            StartCoroutine(ChangeGear(1));
        }

        // Downshifts when rpm falls under 40% of rpmValue.
        if (rpm < rpmValue * 0.4f)
        {
            if (currentGear > 1)
            {
                StartCoroutine(ChangeGear(-1));
            }
        }
    }

    private float GetShiftingBonus(float shiftRPM)
    {
        // For example, shifting at 0.87 of rpmValue with perfectShift 0.8 gives 0.14, which falls
        // in the good band.
        float difference = Mathf.Abs(GetRpmProgress(shiftRPM) - perfectShift) * 2;

        // The result becomes bonusValue: it scales the shift delay and trims power by 5% of
        // upgradedHP per unit, so 0.3 for a perfect shift costs far less than 2 for a very bad
        // one.
        if (difference < perfectRange)
        {
            // After a downshift, the next perfect or good upshift is not counted and only clears
            // the flag; the early and late bands leave the flag set.
            if (!downShift)
            {
                perfectShiftCount++;
                if (!AI)
                {
                    game.textShift.text = LocalizationManager.i.GetText("PERFECT_SHIFT");
                    game.textShift.color = Color.green;
                }
            }
            else
            {
                downShift = false;
            }

            return 0.3f;
           
        }

        if (difference < perfectRange + goodRange)
        {
            if (!downShift)
            {
                if (!AI)
                {
                    game.textShift.text = LocalizationManager.i.GetText("GOOD_SHIFT");
                    game.textShift.color = Color.red + Color.yellow;
                }
                goodShiftCount++;
            }
            else
            {
                downShift = false;
            }
            return 0.7f;
        }

        if (difference < perfectRange + goodRange + badRange)
        {
            if (!AI)
            {
                if (GetRpmProgress(shiftRPM) < perfectShift)
                {
                    game.textShift.text = LocalizationManager.i.GetText("EARLY_SHIFT");
                }
                else
                {
                    game.textShift.text = LocalizationManager.i.GetText("LATE_SHIFT");
                }

                game.textShift.color = Color.red;
            }

            return 1.2f;
        }

        if (!AI)
        {
            if (GetRpmProgress(shiftRPM) < perfectShift)
            {
                game.textShift.text = LocalizationManager.i.GetText("EARLY_SHIFT");
            }
            else
            {
                game.textShift.text = LocalizationManager.i.GetText("LATE_SHIFT");
            }

            game.textShift.color = Color.red;
        }

        return 2f;
    }

    private float GetRpmProgress(float value)
    {
        // Fraction of the limiter; for example, rpm 8.3 with rpmValue 16.6 gives 0.5.
        return value / rpmValue;
    }

    private void UpdateShiftPrecision()
    {
        // Only AI cars draw an offset; for others, shiftPrecision keeps its initial 0.
        if (!AI)
            return;

        if(AIDifficulty == Difficulty.EASY)
        {
            shiftPrecision = UnityEngine.Random.Range(-easyRange, easyRange);
        }
        else if (AIDifficulty == Difficulty.MEDIUM)
        {
            shiftPrecision = UnityEngine.Random.Range(-mediumRange, mediumRange);
        }
        else
        {
            shiftPrecision = UnityEngine.Random.Range(-hardRange, hardRange);
        }
    }

    /// <summary>
    /// Offset added to perfectShift by UpdateAutomaticGearbox.
    /// </summary>
    float shiftPrecision = 0;

    void Update()
    {
        if (menu)
            return;

        if(automaticGearbox)
        {
            UpdateAutomaticGearbox();
        }

        if (AI)
        {
            // The AI fires nitro in its chosen gear or above, past its chosen rpm fraction, if any
            // nitro remains.
            if (currentGear >= AINitroStartGear && GetRpmProgress(rpm) >= AINitroStartRpm && !nitroActive && nitroPower > 0)
            {
                ActivateNitro();
            }
        }

        // Picks up gear changes that the coroutines made since the last frame.
        SetXG();
       
        UpdateNitro(Time.deltaTime);

        UpdateInput();

        // Force uses the torque computed in the previous frame's CalculatePhysicValues.
        UpdateForce(Time.deltaTime);

        UpdateEngine();

        smoothRPM = Mathf.Lerp(smoothRPM, rpm, Time.deltaTime * 20);

        if (!AI)
        {
            // The needle turns from 0 to -180 degrees as RPM goes from 0 to maxRPM.
            game.sprite.transform.rotation = Quaternion.Euler(0, 0, -180 * (ValueToRPM(smoothRPM) / maxRPM));
        }
          

        if (!AI)
        {
            game.txtGear.text = "" + currentGear;
        }
        
        if (!AI)
        {
            game.txtSpeed.text = "" + Mathf.FloorToInt(kph);
        }
        

        if (CommonScript.i.sounds && !CommonScript.i.gameScript.paused)
        {
            // Pitch runs from 1 to 2 with RPM; AI cars play at half volume, and the engine layer
            // drops to 20% after the finish.
            audio[SND_ENGINE].pitch = 1f + 1f * (ValueToRPM(rpm) / maxRPM);
            if (AI)
            {
                audio[SND_ENGINE].volume = (0.5f + 0.5f * (ValueToRPM(rpm) / maxRPM)) * 0.5f * (finished ? 0.2f : 1);
            }
            else
            {
                audio[SND_ENGINE].volume = (0.5f + 0.5f * (ValueToRPM(rpm) / maxRPM)) * (finished ? 0.2f : 1);
            }

            audio[SND_HIGH_RPM].pitch = 1f + 1f * (ValueToRPM(rpm) / maxRPM);
            if (AI)
            {
                audio[SND_HIGH_RPM].volume = 0.5f * (ValueToRPM(rpm) / maxRPM) * 0.5f;
            }
            else
            {
                audio[SND_HIGH_RPM].volume = 0.5f * (ValueToRPM(rpm) / maxRPM);
            }

        }
        else
        {
            audio[SND_ENGINE].volume = 0;
            audio[SND_HIGH_RPM].volume = 0;
        }

        if (!AI)
        {
            game.tcObj.SetActive(tractionActive);
        }
        
        if (tractionActive)
        {
            if (CommonScript.i.sounds && !CommonScript.i.gameScript.paused)
            {
                if (AI)
                {
                    audio[SND_SKID].volume = 1 * 0.5f;
                }
                else
                {
                    audio[SND_SKID].volume = 1;
                }
            }
            else
            {
                audio[SND_SKID].volume = 0;
            }
        }
        else
        {
            audio[SND_SKID].volume = 0;
        }

        // The timer restarts whenever the car is fully stopped, so it measures from when the car
        // starts rolling.
        if (kph == 0)
        {
            speed1Time = 0;
            accTime = 0;
        }

        else
        {
            // Comparing with lastKph fires once per crossing; going from 98 to 101 km/h between
            // frames records accTime at that frame.
            if (kph >= 100 && lastKph < 100)
            {
                accTime1 = CommonScript.i.RoundTo3D(accTime) + " s";
            }

            if (kph >= 200 && lastKph < 200)
            {
                accTime2 = CommonScript.i.RoundTo3D(accTime) + " s";
            }

            if (kph > maxSpeed)
            {
                maxSpeed = kph;
            }

            accTime += Time.deltaTime;
        }

        if (bonusValue > 0)
        {
            // Decays at 0.1 per second, so a bad shift's 1.2 lasts about 12 s unless another
            // upshift replaces it.
            bonusValue -= Time.deltaTime * 0.1f;
        }

        lastKph = kph;

        UpdateWheels();

        UpdateSmoke();
    }

    GameObject nitroObj;

    void UpdateNitro(float step)
    {
        if (!nitroActive)
            return;

        if (nitroPower > 0)
        {
            // nitroPower counts down in real seconds; the flame follows nitroActive and is hidden
            // on the frame the power runs out.
            nitroPower -= Time.deltaTime;

            if (nitroPower <= 0)
            {
                nitroActive = false;
            }

            if (nitroObj != null)
            {
                nitroObj.SetActive(nitroActive);
            }
        }
    }

    void UpdateForce(float step)
    {
        if (throttle)
        {
            // Shift penalty is 5% of upgradedHP per unit of bonusValue; for example, 60 HP with
            // bonusValue 1.2 loses 3.6.
            float bonus = -upgradedHP * 0.05f * bonusValue;
            // Over-rev penalty past the shift point: 60 HP at progress 0.9 with perfectShift 0.8
            // loses 60*2*0.1 = 12.
            float rest = GetRpmProgress(rpm) > perfectShift ? (upgradedHP * 2 * (GetRpmProgress(rpm) - perfectShift)) : 0;

            // Wheel force is torque times gear and final ratios times scaled effective power over
            // wheel radius; nitro adds 30% of base HP.
            force = torque * (xG * (xD * (0.00425f * (upgradedHP + (nitroActive ? HP * 0.3f : 0) + bonus - rest) / wheel_r)));
        }
        else
        {
            if (brake)
            {
                // Braking sets a fixed -10000 N.
                force = -10000;
            }
            else
            {
                // When coasting, force eases toward zero by 10% per 30 fps frame.
                force = Mathf.Lerp(force, 0, 0.1f * (step * 30));
            }
        }
    }

    void UpdateWheels()
    {
        // Driven wheels show a fixed fast spin while in gear and within 0.1 s of traction control
        // engaging; otherwise rims spin at kph*10.
        if ((currentGear > 0 && tractionInactiveDuration < 0.1f) && (drive == Drive.FWD || drive == Drive.AWD))
        {
            speedRotation[0].rotation = Vector3.back * 1000;
        }
        else
        {
            speedRotation[0].rotation = Vector3.back * kph * 10;
        }

        if ((currentGear > 0 && tractionInactiveDuration < 0.1f) && (drive == Drive.RWD || drive == Drive.AWD))
        {
            speedRotation[1].rotation = Vector3.back * 1000;
        }
        else
        {
            speedRotation[1].rotation = Vector3.back * kph * 10;
        }
    }

    bool nitroActive;
    float nitroDuration;
    /// <summary>
    /// Seconds of nitro left; UpdateUpgrades sets it to the equipped nitro values summed and
    /// divided by 10.
    /// </summary>
    float nitroPower;

    public void ActivateNitro()
    {
        // The sound plays on every call, but nitro only starts if power remains.
        CommonScript.i.playSound(CommonScript.i.clipNitro, AI ? 0.5f : 1f);
        nitroActive = nitroPower > 0;
    }

    float AINitroStartRpm;
    int AINitroStartGear;

    /// <summary>
    /// kph from the previous step, for one-time threshold crossings.
    /// </summary>
    float lastKph;

    bool throttlePressed;
    bool brakePressed;

    public void ThrottlePress()
    {
        if (autoGas)
            return;

        throttlePressed = true;
    }

    public void ThrottleRelease()
    {
        if (autoGas)
            return;

        throttlePressed = false;
    }

    public void BrakePress()
    {        
        brakePressed = true;
    }

    public void BrakeRelease()
    {
        brakePressed = false;
    }

    public void GearUp()
    {
        if (finished)
            return;

        // Ignored during a shift or in top gear; from gear 0 this performs the launch.
        if (currentGear < gearRatio.Count && !changingGear)
        {
            StartCoroutine(ChangeGear(1));
        }
    }

    public void GearDown()
    {
        if (finished)
            return;

        // Allowed only from second gear up and while RPM is under 90% of maxRPM.
        if (currentGear > 1 && ValueToRPM(rpm) < maxRPM * 0.9f && !changingGear)
        {
            StartCoroutine(ChangeGear(-1));
        }
        
    }

    /// <summary>
    /// True for the whole shift coroutine: it cuts throttle, disables the acc floor and blocks new
    /// shifts.
    /// </summary>
    bool changingGear = false;
    /// <summary>
    /// 50 for a perfect start and 10 for a good one; set only for the player.
    /// </summary>
    [HideInInspector]
    public int launchBonus = 0;
    bool downShift = false;

    float startPrecission;
    float hardRange;

    IEnumerator ChangeGear(int inc)
    {
        // Set before the first yield, so a second request in the same frame is refused.
        changingGear = true;

        // Shifting out of neutral is the launch, scored on the distance from the perfectStart
        // fraction instead of by GetShiftingBonus.
        if (currentGear == 0)
        {
            float rpmDelta = Mathf.Abs(GetRpmProgress(rpm) - game.perfectStart);

            // Launch speed falls as the miss grows; a delta of 0.1 gives (0.7-0.1)*5 = 3 m/s.
            float speedBonus = (0.7f - rpmDelta) * 5;
            velo = speedBonus;

            if (!AI)
            {
                // Bands are half the configured ranges because rpmDelta is a one-sided distance.
                if (rpmDelta <= game.perfectStartRange / 2f)
                {
                    launchBonus = 50;
                    game.textShift.text = LocalizationManager.i.GetText("PERFECT_START");
                    game.textShift.color = Color.green;
                }
                else if (rpmDelta <= game.perfectStartRange / 2f + game.goodStartRange / 2f)
                {
                    launchBonus = 10;
                    game.textShift.text = LocalizationManager.i.GetText("GOOD_START");
                    game.textShift.color = Color.red + Color.yellow;
                }
                else
                {
                    if (!AI)
                    {
                        if (GetRpmProgress(rpm) < game.perfectStart)
                        {
                            game.textShift.text = LocalizationManager.i.GetText("SLOW_START");
                        }
                        else
                        {
                            game.textShift.text = LocalizationManager.i.GetText("WHEELSPIN_START");
                        }

                        game.textShift.color = Color.red;
                    }

                    game.textShift.color = Color.red;
                }
            }
        }
        else
        {
            // Only upshifts are scored and counted; a downshift keeps the last bonusValue and
            // flags the next score.
            if (inc > 0)
            {
                shiftCount++;
                bonusValue = GetShiftingBonus(rpm);
            }
            else
            {
                downShift = true;
            }
        }

        // A quarter of the delay passes before the gear engages and the rest after; a 0.5 s
        // gearbox with a perfect 0.3 gives 0.0375 s, then 0.1125 s.
        yield return new WaitForSeconds(upgradedGearboxSpeed * 0.25f * bonusValue);

        CommonScript.i.playSound(inc > 0 ? CommonScript.i.clipGearUp : CommonScript.i.clipGearDown, AI ? 0.5f : 1f);

        currentGear += inc;

        yield return new WaitForSeconds(upgradedGearboxSpeed * 0.75f * bonusValue);

        changingGear = false;
    }

    private void ResetValues()
    {
        currentGear = 0;
        distance = 0;
        // rpmValue is derived here, so a changed maxRPM takes effect only after this runs.
        rpmValue = RPMToValue(maxRPM);
        acc = 0;
        velo = 0;
        rpm = 0;
        tractionActive = false;
        kph = 0;
    }

    float ValueToRPM(float value)
    {
        // Inverse of RPMToValue: 1.5 maps to 250 RPM, and 16.6 to 7800.
        return value * 500 - 500;
    }

    float RPMToValue(float value)
    {
        return (value + 500) / 500;
    }

    public void UpdateCarColors()
    {
        // Base tint on the diffuse layer; the two gloss layers take their alpha from matt and
        // shinese.
        transform.FindChild("chasis/diffuse").gameObject.GetComponent<tk2dSprite>().color = baseColor;
        transform.FindChild("chasis/gloss").gameObject.GetComponent<tk2dSprite>().color = new Color(glossColor2.r, glossColor2.g, glossColor2.b, matt);
        transform.FindChild("chasis/gloss2").gameObject.GetComponent<tk2dSprite>().color = new Color(glossColor.r, glossColor.g, glossColor.b, shinese);
    }

    float simulationDuration;

    [HideInInspector]
    public float raceTime;

    [HideInInspector]
    public int shiftCount;
    [HideInInspector]
    public int perfectShiftCount;
    [HideInInspector]
    public int goodShiftCount;


    /// <summary>
    /// Simulated seconds to pass length1 to length3; 0 means the distance was not reached in the 60
    /// s run.
    /// </summary>
    public float distance1time;
    public float distance2time;
    public float distance3time;
    /// <summary>
    /// Simulated seconds to reach 100 and 200 km/h.
    /// </summary>
    public float speedLimit1;
    public float speedLimit2;

    public float length1;
    public float length2;
    public float length3;

    public bool recalculateGears;

    /// <summary>
    /// Fixed 1/30 s step for Simulate, independent of the real frame rate.
    /// </summary>
    private float frameDuration = 1f/30f;
    public void Simulate()
    {
        // Quarter mile, half mile and mile, in metres.
        length1 = 402.336f;
        length2 = 804.672f;
        length3 = 1609.344f;

        distance1time = 0;
        distance2time = 0;
        distance3time = 0;
        simulationDuration = 0;

        // Forces AI automatic shifting and full throttle; these flags stay set after the run.
        this.AI = true;
        this.automaticGearbox = true;
        this.autoGas = true;

        // Relies on the upgraded values being set already, since upgradedMass divides every
        // acceleration.
        ResetValues();

        int frames = 0;

        changingGear = false;
        // Starts in first gear, skipping the launch and its scored speed.
        currentGear = 1;

        // Runs 60 simulated seconds in one call, about 1800 steps, without yielding.
        while (simulationDuration <= 60)
        {
            if (automaticGearbox)
            {
                SimulateAutomaticGearbox();
            }            

            SetXG();

            UpdateInput();

            UpdateForce(frameDuration);

            // Same physics as UpdateEngine without HUD or chassis updates; the fixed step doubles
            // acc against the 60 fps baseline.
            UpdateSimulationEngine(frameDuration);

            simulationDuration+=frameDuration;
            frames++;

            if (kph >= 100 && lastKph < 100)
            {
                speedLimit1 = simulationDuration;
            }

            if (kph >= 200 && lastKph < 200)
            {
                speedLimit2 = simulationDuration;
            }

            // The zero check records only the first crossing.
            if(distance1time == 0 && distance > length1)
            {
                distance1time = simulationDuration;
            }

            if(distance2time == 0 && distance > length2)
            {
                distance2time = simulationDuration;
            }

            if(distance3time == 0 && distance > length3)
            {
                distance3time = simulationDuration;
            }

            lastKph = kph;
        }
    }

    /// <summary>
    /// Hold time accumulated in the current simulated shift.
    /// </summary>
    private float shiftDelay1;
    private float shiftDelay2;

    private void UpdateSimulationEngine(float step)
    {     
        CalculateRPM();

        if (rpm < 1.5f)
        {
            rpm = 1.5f + UnityEngine.Random.Range(-1f, 1f) / 10;
        }

        if (ValueToRPM(rpm) > maxRPM)
        {
            // Limiter noise here is skewed low, from -0.3 to +0.1, unlike the ±0.1 in
            // UpdateEngine.
            rpm = rpmValue + UnityEngine.Random.Range(-3f, 1f) / 10;
            if (acc < 0)
            {
                velo = velo + acc * 0.1f;
            }
        }
        else
        {
            velo = velo + acc * 0.1f;
        }

        CalculatePhysicValues(step);

        UpdateTractionControl(frameDuration);

        if(velo + acc * 0.1f < 0)
        {
            velo = 0;
        }

        kph = velo * 3.6f;

        distance += velo * step;       
    }

    void SimulateAutomaticGearbox()
    {
        // Shifts only at the limiter, not at perfectShift, and stays in the shift until the hold
        // ends even if rpm drops.
        if(rpm >= rpmValue || changingGear)
        {
            if(currentGear < gearRatio.Count)
            {
                changingGear = true;                
                shiftDelay1 += frameDuration;
                // Holds for upgradedGearboxSpeed worth of steps: 0.5 s is 15 steps at 1/30 s, with
                // throttle cut by changingGear meanwhile.
                if(shiftDelay1 < upgradedGearboxSpeed)
                {
                    return;
                }
                currentGear += 1;
                changingGear = false;
            }            
        }

        // Reached when not shifting or after the gear engages, so the next shift starts from zero.
        shiftDelay1 = 0;
    }

    public void UpdateUpgrades()
    {
        // Uses the selected car's equipped counts; each upgrade list must have at least that many
        // entries.
        CarItem carItem = CommonScript.i.carItem[CommonScript.i.carSelected];

        upgradedHP = HP;

        // Upgrades are cumulative: level N adds entries 0 to N-1, and with none equipped the level
        // field keeps its old value.
        for (int i = 0; i < carItem.engineUpgradeEquipped; i++)
        {
            upgradedHPLevel = i + 1;
            upgradedHP += engineUpgrades[i].value;
        }

        upgradedGearboxSpeed = gearboxSpeed;

        for (int i = 0; i < carItem.gearboxUpgradeEquipped; i++)
        {
            upgradedGearboxSpeedLevel = i + 1;
            // Gearbox and weight upgrades subtract, shortening shifts and lightening the car.
            upgradedGearboxSpeed -= gearboxUpgrades[i].value;
        }

        nitroPower = 0;

        for (int i = 0; i < carItem.nitroUpgradeEquipped; i++)
        {
            upgradedNitroLevel = i + 1;
            nitroPower += nitroUpgrades[i].value;
        }

        // Converted to seconds of boost: values 10 and 20 give 3 s.
        nitroPower = nitroPower / 10.0f;

        upgradedGrip = tractionTreshold;

        for (int i = 0; i < carItem.tyresUpgradeEquipped; i++)
        {
            upgradedGripLevel = i + 1;
            upgradedGrip += tyresUpgrades[i].value;
        }


        upgradedMass = mass;

        for (int i = 0; i < carItem.weightUpgradeEquipped; i++)
        {
            upgradedMassLevel = i + 1;

            upgradedMass -= weightUpgrades[i].value;
        }

        UnityEngine.Debug.Log("upgradedHP " + upgradedHP);
        UnityEngine.Debug.Log("upgradedGearboxSpeed " + upgradedGearboxSpeed);
        UnityEngine.Debug.Log("upgradedMass " + upgradedMass);
        UnityEngine.Debug.Log("nitroPower " + nitroPower);
    }

    public void UpdateEnemyUpgrades()
    {
        // Opponents race on base values with no nitro time, and their level fields are left
        // unchanged.
        upgradedHP = HP;
        upgradedGearboxSpeed = gearboxSpeed;

        nitroPower = 0;

        nitroPower = nitroPower / 10.0f;

        upgradedGrip = tractionTreshold;

        upgradedMass = mass;
    }


    public int upgradedHPLevel;
    public int upgradedMassLevel;
    public int upgradedNitroLevel;
    public int upgradedGearboxSpeedLevel;
    public int upgradedGripLevel;

    /// <summary>
    /// Effective values used by the physics, set by UpdateUpgrades or UpdateEnemyUpgrades.
    /// </summary>
    public float upgradedHP;
    public float upgradedMass;
    public float upgradedGearboxSpeed;
    public float upgradedGrip;

    /// <summary>
    /// Last upshift score from GetShiftingBonus, decaying in Update; it scales shift time and trims
    /// power.
    /// </summary>
    private float bonusValue;

    public void Finish()
    {
        finished = true;

        // Race time is the rolling timer, measured from when the car began moving.
        raceTime = accTime;

        if (!AI)
        {
            float record = 0;
            // Each race length has its own stored best; a lower time, or a negative stored value,
            // is replaced through the car item and SaveCar.
            if (CommonScript.i.raceLength == RaceLength.MILE_1_4)
            {
                record = PlayerPrefs.GetFloat("carItem[" + CommonScript.i.carSelected + "].record1");

                if (record < 0 || record > raceTime)
                {
                    CommonScript.i.carItem[CommonScript.i.carSelected].record1 = raceTime;
                    CommonScript.i.SaveCar(CommonScript.i.carSelected);
                }
            }
            else if (CommonScript.i.raceLength == RaceLength.MILE_1_2)
            {
                record = PlayerPrefs.GetFloat("carItem[" + CommonScript.i.carSelected + "].record2");

                if (record < 0 || record > raceTime)
                {
                    CommonScript.i.carItem[CommonScript.i.carSelected].record2 = raceTime;
                    CommonScript.i.SaveCar(CommonScript.i.carSelected);
                }
            }
            else if (CommonScript.i.raceLength == RaceLength.MILE_1)
            {
                record = PlayerPrefs.GetFloat("carItem[" + CommonScript.i.carSelected + "].record3");

                if (record < 0 || record > raceTime)
                {
                    CommonScript.i.carItem[CommonScript.i.carSelected].record3 = raceTime;
                    CommonScript.i.SaveCar(CommonScript.i.carSelected);
                }
            }
        }
    }

    public void SetColor(string colorName)
    {
        // Looks up a CarMaterial asset by name under a Resources folder.
        CarMaterial mat = Resources.Load<CarMaterial>("CarMaterials/" + colorName);

        if (mat != null)
        {
            baseColor = mat.diffuse;
            glossColor2 = mat.gloss2;
            matt = mat.mattValue;
            glossColor = mat.gloss1;
            shinese = mat.glossValue;
        }
        else
        {
            // On failure, the previous colours stay and are reapplied below.
            Debug.Log("Problem loading car material");
        }

        UpdateCarColors();
    }

    public void SetRandomColor()
    {
        CarMaterial[] mats = Resources.LoadAll<CarMaterial>("CarMaterials");

        // The int overload of Range excludes its upper bound, so the index stays within the loaded
        // array.
        SetColor(mats[UnityEngine.Random.Range(0, mats.Length)].name);
    }
}
