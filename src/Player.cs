/*
 * Drives a runner that rolls around the inside of a rotating circular level. A state machine
 * switches the runner between menu, run, teleport, overcharge, death and level-change behaviour.
 * Each run frame reads keyboard and touch input for jumps and colour swaps. It then moves the
 * runner by sphere casts and sends the collider layer it hit to a hit handler. The world angle is
 * stored in `m_Level.Position`, and this file's states rewrite it to scroll, rewind or slide the
 * level. Score, collectables and the off-centre score penalty are kept in fields shared by the
 * states and reset on spawn, death and level change.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class Player : StateMachineBehaviour
{
    /// <summary>
    /// Rollback curve sampled by `UpdateDeath` after the slowdown phase; an output of 0 keeps the
    /// death position and 1 reaches the respawn position.
    /// </summary>
    public AnimationCurve m_DeathRollback = null;
    /// <summary>
    /// Brightness pulse added to the base colour by `UpdateColor`; its input is the fraction of the
    /// current `m_ColorCurveTime` cycle.
    /// </summary>
    public AnimationCurve m_ColorIntensity = null;
    public GameObject m_RollDownFX = null;
    public GameObject m_RollUpFX = null;
    public GameObject m_MainCamera = null;

    public GameObject m_ColorPanel = null;
    public GameObject m_ScorePanel = null;

    private ParticleEmitter m_RollDownFXEmitter = null;
    private ParticleEmitter m_RollUpFXEmitter = null;

    /// <summary>
    /// Death lasts `m_DeathTotalTime` seconds, and its first `m_DeathBreakRatio` share is the
    /// slowdown; with 3 and 0.25 the world decelerates for 0.75 s and rewinds for 2.25 s.
    /// </summary>
    public float m_DeathTotalTime = 3.0f;
    public float m_DeathBreakRatio = 0.25f;

    public float m_ColorCurveTime = 3;

    public ParticlePool m_DeathKillFXPool = new ParticlePool();
    public ParticlePool m_BonusFXPool = new ParticlePool(); 
    public ParticlePool m_LandDownFXPool = new ParticlePool();
    public ParticlePool m_LandUpFXPool = new ParticlePool();
    public ParticlePool m_JumpFromUpFXPool = new ParticlePool();
    public ParticlePool m_JumpFromDownFXPool = new ParticlePool();

    /// <summary>
    /// Seconds elapsed in the death state, plus the level positions the rewind interpolates
    /// between.
    /// </summary>
    float mfDeathTime = 0;
    float mfStartPos = 0;
    float mfEndPos = 0;
    
    float mfColorTime = 0;
    public GameObject m_LevelManager = null;

    public GameObject PlayerRef = null;
    public GameObject PlayerAnim = null;
    public GameObject[] AddObjectToPlayer = null;
    public GameObject BoneRotate = null;

    /// <summary>
    /// When set, `UpdateBoost` scales gravity by the total speed over the base speed.
    /// </summary>
    public bool m_GravityProportionalToSpeed = true;
    /// <summary>
    /// True makes gravity push outward from the origin and false pulls toward it; each jump or
    /// bounce flips it.
    /// </summary>
    public bool m_NegGravity = true;
    public bool m_IsRed = true;

    /// <summary>
    /// Counts movement frames since spawn and serves as a frame stamp, so that gravity flips at
    /// most once per frame through `m_LastBounce`.
    /// </summary>
    public int m_SpawnFrame = 0;

    public float m_Speed = 30.0f;
    public float m_MaxBoostSpeed = 100.0f;
    public float m_AccelBoostSpeed = 50.0f;
    public float m_BreakBoostSpeed = 100.0f;
    public float m_Gravity = 100.0f;

    public float m_ReturnSpeed = 90.0f;
    public float m_ReturnMinSpeed = 5.0f;
    public bool m_ReturnProportional = true;

    float m_GravityScale = 1.0f;

    public Color matRedColor = new Color(1.0f, 0.625f, 0.625f);
    public Color matBlueColor = new Color(0.625f, 1.0f, 0.625f);

    public TrailRenderer m_Trail = null;

    public AudioSource m_MusicSource = null;

    /// <summary>
    /// Kill limits tested by `UpdateKillByLimit`: an angular offset in degrees and a radial band,
    /// with the defaults being more than 100 degrees, a radius under 10 or a radius over 50.
    /// </summary>
    public float KillByAngleOver = 100.0f;
    public float KillTopZone = 50.0f;
    public float KillDownZone = 10.0f;
    public float TimeBeforeJump = 0.2f;

    public float m_TimeBeforeExplode = 1.5f;
    public float ScoreValueByAngle = 5.0f;
    public int ScoreByCollectable = 5000;

    /// <summary>
    /// Holds the previous `m_LastX` each time `UpdateRotateWorld` runs.
    /// </summary>
    public float m_LastOffsetX = -100;
    public float mScoreMulti = 50.0f;

    private LevelManager m_Level = null;

    private int m_LayerMask = 0;
    private GameObject m_LastObjCollide = null;

    private bool m_IsOnGround = false;

    /// <summary>
    /// Buffered jump: an air press sets this, and it is honoured on landing only if fewer than
    /// `TimeBeforeJump` seconds have passed since the press.
    /// </summary>
    private bool m_bWantJump = false;
    private float m_fWantJumpTime = 0;

    /// <summary>
    /// Cooldowns counted down in `UpdateRun`; a jump or touch colour swap is refused until they
    /// reach zero again.
    /// </summary>
    private float m_fBreakColorTime = 0;
    private float m_fBreakJumpTime = 0;
    public float BreakJumpTime = 0.05f;

    /// <summary>
    /// `m_LastX` is the angular offset from the level's down direction, converted to degrees at the
    /// end of `UpdateMove`, and `m_LastY` is the distance from the origin.
    /// </summary>
    private float m_LastX = 0;
    private float m_LastY = 0;

    private bool mbStartRun = false;

    private float m_TargetPosX = 0;
    private float m_TargetPosY = 0;
    private bool m_Revert = false;
    /// <summary>
    /// Value of `m_SpawnFrame` at the last gravity flip; a match blocks a second flip within the
    /// same frame.
    /// </summary>
    private int m_LastBounce = 0;

    /// <summary>
    /// Level index used by Continue; it is only assigned when a following level exists.
    /// </summary>
    private int miChangeToLevel = 0;

    private int miWaitFrame = 0;

    private int miCollectable = 0;

    private float mfScore = 0;

    private float m_TimerExplode = 0;

    private bool m_FlipColor = false;

	// State Machine
	private int m_iWaitFrame = 0;
	private State m_WantedNextState = null;
	private State m_Menu = null;
	private State m_MenuPhysic = null;
	private State m_WaitFrame = null;
	private State m_Run = null;
	private State m_RunPhysic = null;
	private State m_Teleport = null;
	private State m_NegExplode = null;
	private State m_Death = null;
	private State m_ChangeLevel = null;

	/// <summary>
	/// Set by `Spawn` so that a still-running menu physics update stops moving the runner; the menu
	/// enter and exit callbacks clear it.
	/// </summary>
	bool m_bRequestSpawn = false;

	/// <summary>
	/// Stops the off-centre penalty HUD: its animation is stopped, its child emitter is turned off
	/// and advanced two seconds, the HUD is deactivated and the reference is cleared so
	/// `UpdateRotateWorld` can show it again.
	/// </summary>
	public void HideNegateHUD()
	{
		if( mShowedHUDNegate != null )
		{
			mShowedHUDNegate.animation.Stop();
			mShowedHUDNegate.transform.GetChild(0).gameObject.particleEmitter.emit = false;
			mShowedHUDNegate.transform.GetChild(0).gameObject.particleEmitter.Simulate(2.0f);
			mShowedHUDNegate.SetActiveRecursively(false);
			mShowedHUDNegate = null;
		}
	}

	/// <summary>
	/// Restarts a run. Score, counters and flags are reset, and the runner is placed at the exit of
	/// teleport 1 or at the fixed fallback position. Run begins after the frame wait through
	/// `m_WaitFrame`.
	/// </summary>
	public void Spawn()
	{
		m_LastX = 0;
		m_LastBounce = 0;
		mfBufferScore = 0;
		mfScore = 0;
		miCollectable = 0;

		m_bRequestSpawn = true;

		// The runner's placement and the level angle both come from the same exit offset. The
		// offset's x component is an angle in degrees and its y component is a distance from the
		// origin.
		Environment TEnv = m_Level.FindTeleportOut(1);
		if( TEnv != null )
		{
			Vector2 vPos = new Vector2(0.0f, -TEnv.OutOffset.y);
			vPos = MathUtil.Rotate(vPos, MathUtil.Deg2Rad(TEnv.OutOffset.x + m_Level.StartAngle + 180) );
			
			transform.position = new Vector3(vPos.x, vPos.y, 0.0f);
			m_Level.Spawn(TEnv.OutOffset.x - 90 - m_Level.StartAngle);
		}
		else
		{
			m_Level.Spawn(0);

			transform.position = new Vector3(0.0f, -25.0f, 0.0f);
		}
		
		ResetScore();
		
		mFXTop.transform.localPosition = new Vector3(-20.0f, 16.17f, 44.8f);

		m_IsRed = true; 
		m_SpawnFrame = 0;
		m_IsOnGround = false;
		m_fBreakJumpTime = 0.0f;
		m_fBreakColorTime = 0.0f;
		m_bWantJump = false;
		m_SpeedBonus = 0;
		m_NegGravity = true;
		m_Revert = false;

		// With 3, `UpdateWaitFrame` decrements over three updates and switches on the fourth.
		WaitAndChangeState(3, m_Run);
	}
	 
	public void SpawnMenu()
	{
		SetNextState(m_Menu);
	}

	public int GetScore() { return (int)mfScore; }
	public int GetCollectable() { return miCollectable; }
	/// <summary>
	/// Returns the base colour without the pulse that `UpdateColor` adds.
	/// </summary>
	public Color GetColor() { if (m_IsRed) return matRedColor; return matBlueColor; }
	public int GetSpawnFrame() { return m_SpawnFrame; }

    /// <summary>
    /// Sweeps a sphere along `_vMove`. On a hit the runner is parked `_fRadius + _fSkinWidth` (1.75
    /// in every call here) off the surface along the hit normal, the collider is remembered for the
    /// hit handlers, and its layer is returned. If nothing is hit the full move is applied and 0 is
    /// returned, which `ProcessHit` ignores; a zero-length move also returns 0.
    /// </summary>
    int MoveTo(Vector3 _vMove, float _fRadius, float _fSkinWidth, int _iMaxStep, int iLayerMask, bool _bCheckGround)
    {
        Vector3 vNormalizeMove = _vMove;
        float fLength = vNormalizeMove.magnitude;
        if (_bCheckGround)
        {
            // Ground is only re-evaluated by the gravity sweep; the lateral and return sweeps
            // leave it unchanged.
            m_IsOnGround = false;
        }
        if (fLength > 0)
        {
            vNormalizeMove /= fLength;
            Vector3 vFwd = vNormalizeMove;
            RaycastHit hInfo = new RaycastHit();
            if (Physics.SphereCast(transform.position, _fRadius, vFwd, out hInfo, fLength, iLayerMask))
            {
                transform.position = (hInfo.point) + hInfo.normal * (_fRadius + _fSkinWidth);
                m_LastObjCollide = hInfo.collider.gameObject;
                // The hit counts as ground only when the normal faces against the motion, with a
                // dot product below -0.1, so grazing hits do not land the runner.
                if (_bCheckGround && Vector3.Dot(hInfo.normal, vNormalizeMove) < -0.1f)
                {
                    m_IsOnGround = true;
                }
                return hInfo.collider.gameObject.layer;
            }
            else
            {
                transform.position = transform.position + vFwd * fLength;
            }
        }
        return 0;
    }

    /// <summary>
    /// Runs one movement frame in three sweeps: lateral motion from the world rotation, a radial
    /// gravity step, and a pull of the angular offset back toward the level's down direction. Each
    /// sweep's hit is handled before the next sweep starts.
    /// </summary>
    void UpdateMove()
    {
        m_SpawnFrame++;

        // Every layer is collidable except one colour layer: layer 12 is excluded while red and
        // layer 11 while blue.
        m_LayerMask = int.MaxValue;
        if (m_IsRed)            m_LayerMask &= ~(1 << 12);
        else                    m_LayerMask &= ~(1 << 11);

        UpdateColor();

        float fDeltaTime = Time.deltaTime;

        float fRotateCoef = (m_Revert ? -1.0f : 1.0f);
        // Degrees this frame; for example, speed 30 with no bonus at 0.02 s gives 0.6, and the
        // sign is negated while reverted.
        float fRotateWorld = fRotateCoef * (m_Speed + m_SpeedBonus) * fDeltaTime;

        Vector3 vPosition = UpdateRotateWorld(fRotateWorld);

        Vector3 vMoveLateral = vPosition - transform.position;
        ProcessHit(MoveTo(vMoveLateral, 1.5f, 0.25f, 1, m_LayerMask, false));

        // The radius and angle below are taken from this pre-gravity position, and the return
        // sweep moves relative to it.
        vPosition = transform.position;

        fRotateWorld *= Mathf.Deg2Rad;

        // Gravity points along the runner's position vector, outward from the origin when
        // `m_NegGravity` is set and inward otherwise, and scales with `m_GravityScale`.
        Vector3 vWorldGravityDir = new Vector3(vPosition.x, vPosition.y, 0);
        if( m_NegGravity == false)
            vWorldGravityDir = new Vector3(-vPosition.x, -vPosition.y, 0);
        Vector3 vMoveGravity = vWorldGravityDir.normalized * (m_Gravity * m_GravityScale) * fDeltaTime;
        ProcessHit( MoveTo(vMoveGravity, 1.5f, 0.25f, 1, m_LayerMask, true) );

        m_LastY = vPosition.magnitude;
        vPosition /= m_LastY;

        Vector2 vDirX = new Vector2(0.0f, -1.0f);
        vDirX = MathUtil.Rotate(vDirX, MathUtil.Deg2Rad(m_Level.Position));
        // The offset is in radians here: the signed angle between the level's rotated down
        // direction and the runner's direction.
        m_LastX = MathUtil.GetAngle(vDirX, new Vector2(vPosition.x, vPosition.y));

        // The offset is eased toward 0 at the return speed plus the boost, converted to radians
        // per second, with this frame's rotation added so the pull keeps up with the world.
        if (m_ReturnProportional)
        {
            m_LastX = MathUtil.ProportionalInterpolation(m_LastX, 0, fDeltaTime, (m_ReturnSpeed + m_SpeedBonus)/180.0f * Mathf.PI + fRotateWorld, m_ReturnMinSpeed/180.0f * Mathf.PI + fRotateWorld);
        }
        else
        {
            m_LastX = MathUtil.LinearInterpolation(m_LastX, 0, ((m_ReturnSpeed + m_SpeedBonus) / 180.0f * Mathf.PI + fRotateWorld), fDeltaTime);
        }

        Vector3 vNewPosition = MathUtil.Rotate(vDirX, m_LastX);
        vNewPosition *= m_LastY;
        vPosition *= m_LastY;
		ProcessHit( MoveTo(vNewPosition - vPosition, 1.5f, 0.25f, 1, m_LayerMask, false) );
		
		// Turns the runner so that its up axis faces the origin.
		transform.rotation = Quaternion.LookRotation(Vector3.back, (-transform.position).normalized );
        // Stored in degrees for `UpdateKillByLimit` and the next `UpdateRotateWorld`.
        m_LastX /= Mathf.PI;
        m_LastX *= 180.0f;
    }

    /// <summary>
    /// Maps the layer returned by `MoveTo` to a hit handler. The four revert layers select the
    /// bounce and once flags, and any other layer, including 0 for no hit, does nothing.
    /// </summary>
    void ProcessHit(int iColId)
    {
        switch (iColId)
        {
            case 13 :
                HitKillZone();
                break;
            case 16 :
                HitTeleport();
                break;
            case 15 :
                HitEndLevel();
                break;
            case 14 :
                HitEnvColBonus();
                break;
            case 18 :
                HitRevert(false, false);
                break;
            case 20 :
                HitRevert(false, true);
                break;
            case 19 :
                HitRevert(true, false);
                break;
            case 21 :
                HitRevert(true, true);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Advances the level angle by `_fAngle` degrees and returns the runner's position rotated by
    /// that angle about the level manager. The same call applies the off-centre score penalty and
    /// triggers tutorials the level has passed.
    /// </summary>
    Vector3 UpdateRotateWorld(float _fAngle)
    {
        m_Level.Position += _fAngle;

        _fAngle *= Mathf.Deg2Rad;

        m_LastOffsetX = m_LastX;

        Vector3 vPosition = transform.position - m_LevelManager.transform.position;

        float fCos = Mathf.Cos(_fAngle);
        float fSin = Mathf.Sin(_fAngle);

        vPosition = new Vector3(vPosition.x * fCos - vPosition.y * fSin,
            vPosition.x * fSin + vPosition.y * fCos,
            vPosition.z);

        vPosition += m_LevelManager.transform.position;

        // The penalty runs while the stored offset is non-zero. It builds up in `mfBufferScore`,
        // and the first time the buffer passes 1 the whole buffer is charged at once. For example,
        // at an offset of 10 and 0.02 s frames the buffer grows by 0.2 per frame; after six frames
        // it is 1.2, and 1.2 × 50 = 60 is subtracted.
        if (Mathf.Abs(m_LastX) > MathUtil.Deg2Rad(0.1f))
        {
            mfBufferScore += Mathf.Abs(m_LastX) * Time.deltaTime;
            if (mfBufferScore > 1.0f)
            {
                if (mShowedHUDNegate == null)
                {
                    // The HUD reference is set on every platform, so only the first crossing
                    // charges the buffer. Later frames charge `|m_LastX| × dt × mScoreMulti`, 10
                    // per frame in the example, while the visuals are limited to fast platforms.
                    mShowedHUDNegate = mHUDNegate;

					if( GameManager.IsAFastPlatform() )
					{
						mShowedHUDNegate.SetActiveRecursively(true);
						AnimUtil.StopAndPlay(mShowedHUDNegate, mHUDNegateAnimShow);
						mShowedHUDNegate.animation.PlayQueued(mHUDNegateAnimLoop);
					}

                    mfScore -= mfBufferScore * mScoreMulti;
                }
                else
                {
                    mfScore -= Mathf.Abs(m_LastX) * Time.deltaTime * mScoreMulti;
                }

				if( mShowedHUDNegate != null && GameManager.IsAFastPlatform() )
				{
					// Keeps the HUD 10 units from the runner on the camera's side, facing the same
					// way as the camera.
					mShowedHUDNegate.transform.position 
						= transform.position + m_MainCamera.transform.forward * -10;
					
					mShowedHUDNegate.transform.rotation = m_MainCamera.transform.rotation;
				}
            }
        }
        else
        {
            // Back on centre, the buffer is cleared and the HUD is released, so the next excursion
            // charges the buffer again.
            mfBufferScore = 0;
            if (mShowedHUDNegate != null)
            {            
				if( GameManager.IsAFastPlatform() )
				{
					AnimUtil.StopAndPlay(mShowedHUDNegate, mHUDNegateAnimHide);
				}
				
				mShowedHUDNegate = null;
            }
        }
        // Shows each tutorial of the current level that has not yet been shown once the level
        // angle passes its position.
        List<int> liLevelTutorial = m_Level.GetLevelTutorial();
        foreach (int iIndex in liLevelTutorial)
        {
            if (m_Level.m_Tutorials[iIndex].m_IsAlreadyShow == true)
            {
                continue;
            }
            if (m_Level.m_Tutorials[iIndex].m_LevelPosition < m_Level.Position)
            {
                m_Game.ShowTutorial(iIndex);
            }
        }
        return vPosition;
    }

	/// <summary>
	/// `InitStates` must run before any `SetNextState`, and the FX pools must be initialised before
	/// any spawn. `m_Level` is only resolved when a level manager is assigned, and the rest of the
	/// code assumes it is set.
	/// </summary>
	void Start ()
	{
        InitStates();

        mFXTop = GameObject.Find("HUDCamera/BackGroundElement/FX_WheelEnd");

        m_BonusFXPool.Init();
        m_JumpFromDownFXPool.Init();
        m_JumpFromUpFXPool.Init();
        m_LandDownFXPool.Init();
        m_LandUpFXPool.Init();
        m_DeathKillFXPool.Init();

        m_Game = GameObject.Find("GameManager").GetComponent<GameManager>();

        m_RollDownFXEmitter = m_RollDownFX.GetComponent<ParticleEmitter>();

        m_RollUpFXEmitter = m_RollUpFX.GetComponent<ParticleEmitter>();

        if (m_LevelManager != null)
            m_Level = m_LevelManager.GetComponent<LevelManager>();

        SetNextState(null);
	}

    /// <summary>
    /// Each State receives an update method and, for the main states, enter and exit methods. The
    /// two physics states carry only an update method and are installed by the enter methods of
    /// menu and run.
    /// </summary>
    private void InitStates()
    {
        m_Run = new State(UpdateRun, EnterRun, ExitRun);
        m_RunPhysic = new State(UpdateRunPhysic, null, null);
        m_Teleport = new State(UpdateTeleport, EnterTeleport, ExitTeleport);
        m_Death = new State(UpdateDeath, EnterDeath, ExitDeath);
        m_NegExplode = new State(UpdateNegExplode, EnterNegExplode, ExitNegExplode);
        m_ChangeLevel = new State(UpdateChangeLevel, EnterChangeLevel, ExitChangeLevel);
        m_Menu = new State(null, EnterMenu, ExitMenu);
        m_MenuPhysic = new State(UpdateMenuPhysic, null, null);
        m_WaitFrame = new State(UpdateWaitFrame, null, null);
    }

	/// <summary>
	/// Parks the machine in `m_WaitFrame` for `_iWaitFrame` extra updates before it enters
	/// `_State`.
	/// </summary>
	private void WaitAndChangeState(int _iWaitFrame, State _State)
	{
		m_iWaitFrame = _iWaitFrame;
		m_WantedNextState = _State;
		SetNextState( m_WaitFrame );
	}

	private void UpdateWaitFrame()
	{
		if( m_iWaitFrame > 0 )
			--m_iWaitFrame;
		else
			SetNextState( m_WantedNextState );
	}

	/// <summary>
	/// Resets the level to angle 0 and puts the runner at radius 38.5 with the default gravity,
	/// direction and colour, then starts menu physics.
	/// </summary>
	private void EnterMenu(State _LastState)
	{
		HideNegateHUD();
        
        m_BonusFXPool.Reset();

		mFXTop.transform.localPosition = new Vector3(-20.0f, 16.17f, 44.8f);

		m_Level.Spawn(0);

		m_NegGravity = true;
		m_Revert = false;
		m_IsRed = true;	
		m_bRequestSpawn = false;	

		transform.position = new Vector3(0.0f, -38.5f, 0.0f);
        
        SetNextPhysicState( m_MenuPhysic );
    }

    /// <summary>
    /// Rolls the runner along a fixed radius of 38.5 as the level turns, and spins its bone as if
    /// it rolled on a wheel of radius 1.5, the sphere radius used in `MoveTo`.
    /// </summary>
    private void UpdateMenuPhysic()
    {
		if( m_bRequestSpawn )
			return;

        float fRotateCoef = (m_Revert ? -1.0f : 1.0f);
        float fRotateWorld = fRotateCoef * (m_Speed + m_SpeedBonus) * Time.deltaTime;
        m_Level.Position += fRotateWorld;

        Vector2 DirX = new Vector2(0.0f, -38.5f);
        DirX = MathUtil.Rotate(DirX, MathUtil.Deg2Rad(m_Level.Position));

        transform.position = new Vector3(DirX.x, DirX.y, 0.0f);

        transform.rotation = Quaternion.LookRotation(Vector3.back, (-transform.position).normalized );
		
        Vector3 vPos = transform.position - m_LevelManager.transform.position;
        float fRotateCoefBone = (m_Revert ? -1.0f : 1.0f);
        float fRotateWorldBone = fRotateCoefBone * (m_Speed + m_SpeedBonus);


        fRotateWorldBone = fRotateWorldBone / 180.0f * Mathf.PI; 
		if (m_NegGravity == true)
        {
            // Spin rate = speed in rad/s × (radius ∓ 1.5) / 1.5. For example, 30 degrees/s ≈ 0.524
            // rad/s at radius 38.5 gives 0.524 × 37 / 1.5 ≈ 12.9 rad/s; the sign flips with
            // gravity because the runner touches the opposite side.
            fRotateWorldBone = fRotateWorldBone * (vPos.magnitude - 1.5f) / 1.5f * Time.deltaTime;
        }
		else
		{
            fRotateWorldBone = -(fRotateWorldBone * (vPos.magnitude + 1.5f) / 1.5f) * Time.deltaTime;
		}   
		BoneRotate.transform.RotateAround(Vector3.back, fRotateWorldBone);
		
		UpdateColor();
	}

    void ExitMenu(State _NewState)
    {
		m_bRequestSpawn = false;

        SetNextPhysicState( null );
    }

    /// <summary>
    /// `mbStartRun` forces the first run physics frame to choose the land or air animation even if
    /// the ground state did not change.
    /// </summary>
    private void EnterRun(State _LastState)
    {
		mbStartRun = true;
        SetNextPhysicState( m_RunPhysic );
    }

    /// <summary>
    /// Handles run input. The jump key is Space and the colour key LeftControl, swapped when side
    /// control is on. A jump on the ground flips gravity at once and starts the cooldown; a jump in
    /// the air is buffered for `UpdateRunPhysic`.
    /// </summary>
    private void UpdateRun()
    {
        iFrameIndex++;
        m_fBreakJumpTime -= Time.deltaTime;
        m_fBreakColorTime -= Time.deltaTime;

        if ( ( m_Game.GetSideControl() == false && Input.GetKeyDown(KeyCode.Space) == true
        || ( m_Game.GetSideControl() == true && Input.GetKeyDown(KeyCode.LeftControl) == true ) )
        && m_fBreakJumpTime <= 0)
        {
            if (m_IsOnGround == true)
            {
                if (m_LastBounce != m_SpawnFrame)
                {
                    m_NegGravity = !m_NegGravity;
                    m_LastBounce = m_SpawnFrame;
                }
                m_fBreakJumpTime = BreakJumpTime;
            }
            else
            {
                m_bWantJump = true;
                m_fWantJumpTime = 0;
            }
        }

        if ( m_Game.GetSideControl() == false && Input.GetKeyDown(KeyCode.LeftControl) == true
        || m_Game.GetSideControl() == true && Input.GetKeyDown(KeyCode.Space) == true )
        {
            SwapColor();
        }

        bool bGetMouseInputFrame = false;

        bool mColorBreaked = false;
        bool mJumpBreaked = false;

        // Only touches that begin in the lower half of the screen count. The left half is jump and
        // the right half is colour by default, mirrored with side control. `mJumpBreaked` and
        // `mColorBreaked` allow at most one jump and one swap per frame however many fingers land.
        for( int lI = 0 ; lI < Input.touchCount ; lI++ )
        {
            Touch mTouch = Input.touches[lI];

            Vector2 vPos = mTouch.position;
            if( ( vPos.y / Screen.height ) <= 0.5f )
            {
                if( mTouch.phase == TouchPhase.Began )
                {
                    bool bJumpSide;

                    if( m_Game.GetSideControl() == false )
                    {
                        bJumpSide = mTouch.position.x / Screen.width < 0.5f;
                    }
                    else
                    {
                        bJumpSide = mTouch.position.x / Screen.width > 0.5f;
                    }

                    if( bJumpSide == true )
                    {
                        if (mJumpBreaked == false && m_fBreakJumpTime <= 0)
                        {
                            if (m_IsOnGround == true)
                            {
                                if (m_LastBounce != m_SpawnFrame)
                                {
                                    m_NegGravity = !m_NegGravity;
                                    m_LastBounce = m_SpawnFrame;
                                }
                                mJumpBreaked = true;
                                m_fBreakJumpTime = BreakJumpTime;
                            }
                            else
                            {
                                m_bWantJump = true;
                                m_fWantJumpTime = 0;
                            }
                        }
                    }
                    else
                    {
                        if (mColorBreaked == false && m_fBreakColorTime <= 0)
                        {
                            mColorBreaked = true;

                            SwapColor();
                            m_fBreakColorTime = BreakJumpTime;
                        }
                    }
                }
            }
        }

        UpdateBoost(bGetMouseInputFrame);
        UpdatePlayerRotate();
        UpdateCollectables();
    }

    /// <summary>
    /// Moves the runner, expires or consumes the buffered jump, and plays the land or air effects
    /// when the ground state changes. It then checks the kill limits using the values `UpdateMove`
    /// just stored.
    /// </summary>
    private void UpdateRunPhysic()
    {
        bool bWasOnGround = m_IsOnGround;
        UpdateMove();

        m_fWantJumpTime += Time.deltaTime;
        // The buffer expires `TimeBeforeJump` seconds after the press (0.2 s by default); a
        // landing before then flips gravity.
        if (m_bWantJump && m_fWantJumpTime >= TimeBeforeJump)
        {
            m_bWantJump = false;
        }

        if (m_IsOnGround && m_bWantJump)
        {
            m_bWantJump = false;
            if (m_LastBounce != m_SpawnFrame)
            {
                m_LastBounce = m_SpawnFrame;
                m_NegGravity = !m_NegGravity;
            }
        }

        if (mbStartRun || bWasOnGround != m_IsOnGround)
        {
            mbStartRun = false;
            if (m_IsOnGround == true)
                PlayLandAnim();
            else
                PlayAirAnim();
        }

        UpdateKillByLimit();
    }

    void ExitRun(State _NewState)
    {
        if (m_RollDownFXEmitter != null)
            m_RollDownFXEmitter.emit = false;
        if (m_RollUpFXEmitter != null)
            m_RollUpFXEmitter.emit = false;

        SetNextPhysicState( null );
    }

    /// <summary>
    /// Rewinds every animation state to time 0 and samples once so the pose snaps immediately. It
    /// then starts the rolling emitter and landing effect that match the current gravity side.
    /// </summary>
    private void PlayLandAnim()
    {
        bool bRewound = false;
        foreach (AnimationState iter in PlayerAnim.animation)
        {
            if (iter.time != 0)
            {
                iter.time = 0;
                bRewound = true;
            }
        }
        if (bRewound == true)
            PlayerAnim.animation.Sample();

        if (m_NegGravity == true)
        {
            m_RollDownFXEmitter.emit = true;
            m_RollUpFXEmitter.emit = false;
            m_LandDownFXPool.Spawn(transform.position, "FX_PlayerLandDown");
        }
        else
        {
            m_RollDownFXEmitter.emit = false;
            m_RollUpFXEmitter.emit = true;
            m_LandUpFXPool.Spawn(transform.position, "FX_PlayerLandUp");
        }

		if( SFXSource != null && SFXLandingJump != null )
            SFXSource.PlayOneShot(SFXLandingJump);
    }

    /// <summary>
    /// Stops both rolling emitters and spawns the jump effect for the side being left.
    /// </summary>
    private void PlayAirAnim()
    {

		if( SFXSource != null && SFXStartJump != null )
            SFXSource.PlayOneShot(SFXStartJump);

        m_RollDownFXEmitter.emit = false;
        m_RollUpFXEmitter.emit = false;

        if (m_NegGravity)
        {
            m_JumpFromUpFXPool.Spawn(transform.position, "FX_PlayerJumpFromUp");
        }
        else
        {
            m_JumpFromDownFXPool.Spawn(transform.position, "FX_PlayerJumpFromDown");
        }
    }

    public float PlayerTextureMinRotateSpeed = 35; //In Deg.
    public float PlayerTextureMaxRotateSpeed = 500; //In Deg.
    public Texture[] PlayerTextureBySpeed = null;
    int miLastTexture = -1;

    /// <summary>
    /// Spins the bone using the wheel formula from the menu, with the live radius `m_LastY`, and
    /// picks a texture from the spin rate. The rate's position between the min and max speeds,
    /// times the texture count, gives the index, clamped to the array.
    /// </summary>
    void UpdatePlayerRotate()
    {
        float fRotateCoefBone = (m_Revert ? -1.0f : 1.0f);
        float fRotateWorldBone = fRotateCoefBone * (m_Speed + m_SpeedBonus);

        fRotateWorldBone = fRotateWorldBone / 180.0f * Mathf.PI;

        if (m_NegGravity == true)
        {
            fRotateWorldBone = fRotateWorldBone * (m_LastY - 1.5f) / 1.5f * Time.deltaTime;
        }
        else
        {
            fRotateWorldBone = -(fRotateWorldBone * (m_LastY + 1.5f) / 1.5f) * Time.deltaTime;
        }
        if (PlayerTextureBySpeed.Length > 0)
        {
            float fMinSpeed = PlayerTextureMinRotateSpeed / 180.0f * Mathf.PI;
            float fMaxSpeed = PlayerTextureMaxRotateSpeed / 180.0f * Mathf.PI;
            // Example: speed 30 at radius 25 spins at 0.524 × 23.5 / 1.5 ≈ 8.2 rad/s. The bounds
            // are 35° ≈ 0.611 and 500° ≈ 8.727 rad/s, so (8.2 − 0.611) / 8.116 ≈ 0.935, and × 4
            // textures gives index 3.
            int Index = Mathf.Clamp((int)((((Mathf.Abs(fRotateWorldBone / Time.deltaTime) - fMinSpeed) / (fMaxSpeed - fMinSpeed)) * PlayerTextureBySpeed.Length)), 0, PlayerTextureBySpeed.Length - 1);

            if (Index != miLastTexture)
            {
                PlayerRef.renderer.sharedMaterial.mainTexture = PlayerTextureBySpeed[Index];
            }
        }

        BoneRotate.transform.RotateAround(Vector3.back, fRotateWorldBone);
    }

    /// <summary>
    /// Sends the runner to the death state when the offset in degrees or the radius leaves the
    /// allowed band.
    /// </summary>
    void UpdateKillByLimit()
    {
        if (Mathf.Abs(m_LastX) > KillByAngleOver || m_LastY < KillDownZone || m_LastY > KillTopZone)
        {
			if( SFXSource != null && SFXDeath != null )
				SFXSource.PlayOneShot(SFXDeath);

            SetNextState(m_Death);
        }
    }

    /// <summary>
    /// Collects each visible bonus within a planar distance of 2 of the runner, tested by squared
    /// distance under 4. Depth is ignored, and a collected bonus is hidden, so it counts only once.
    /// </summary>
    void UpdateCollectables()
    {
        List<GameObject> lVisibleBonus = m_Level.GetAllVisibleCollectable();
        foreach( GameObject iBonus in lVisibleBonus )
        {
            Vector3 vDist = (iBonus.transform.position - transform.position);

            if (vDist.x * vDist.x + vDist.y * vDist.y < 2.0f * 2.0f && iBonus.GetComponent<Bonus>().Visible == true )
            {
                miCollectable++;

				if( GameManager.IsAFastPlatform() )
				{
                    m_BonusFXPool.Spawn(iBonus.transform.position, "FX_Bonus");
                    m_MainCamera.GetComponent<CameraFixer>().PlayBonusAnim();
				}

                iBonus.GetComponent<Bonus>().Visible = false;

				if( SFXSource != null && SFXBonus != null )
					SFXSource.PlayOneShot(SFXBonus);
            }
        }
    }
    
    /// <summary>
    /// Toggles colour, then checks whether the runner now sits on an object of the new colour. The
    /// runner is projected into each object's local right/up plane, and a squared distance of
    /// exactly 0 to its polygon means overlap, which enters overcharge. With no overlap the state
    /// returns to run, which is how a swap during overcharge ends it.
    /// </summary>
    void SwapColor()
	{
		if( SFXSource != null && SFXChangeColor != null )
			SFXSource.PlayOneShot(SFXChangeColor);

        m_IsRed = !m_IsRed;

        List<GameObject> lvVisibleColObject;

        if( m_IsRed == false )
            lvVisibleColObject = m_Level.GetAllVisibleBlue();
        else
            lvVisibleColObject = m_Level.GetAllVisibleRed();

        foreach( GameObject iColObject in lvVisibleColObject )
        {
            EnvInfo iEnvInfo = iColObject.GetComponent<EnvInfo>();
            if( iEnvInfo == null )
                continue;

            Vector3 vDist = (transform.position - iColObject.transform.position);
            Vector2 vLocalPos = new Vector2( Vector3.Dot(vDist, iColObject.transform.right), Vector3.Dot(vDist, iColObject.transform.up) );

            float fSqrDistance;
            MathUtil.GetNearestPointFromPoly(vLocalPos, iEnvInfo.Poly, out fSqrDistance);

            if( fSqrDistance == 0)
            {
                SetNextState(m_NegExplode);
                return;
            }
        }

        if( this.GetCurrentState() != m_Run )
            SetNextState(m_Run);
    }

    public void HitKillZone()
    {
		if( SFXSource != null && SFXDeath != null )
			SFXSource.PlayOneShot(SFXDeath);

        SetNextState(m_Death);
    }

	/// <summary>
	/// Freezes progress for the rewind: the score and collectables are stored, the runner and its
	/// sibling objects are hidden, and the rewind runs from the current level angle to the angle
	/// `Spawn` will use.
	/// </summary>
	private void EnterDeath(State _LastState)
    {
		HideNegateHUD();

        m_LastBounce = 0;
        m_LastOffsetX = 0;
        m_LastX = 0;
        m_MainCamera.GetComponent<CameraFixer>().PlayDeathAnim();
        mfDeathTime = 0;

        m_fStartDeathScore = mfScore;
        m_iStartDeathCollectable = miCollectable;

        m_DeathKillFXPool.Spawn(transform.position, "FX_DeathFrank");

        PlayerRef.gameObject.renderer.enabled = false;

        mfStartPos = m_Level.Position;
        Environment TEnv = m_Level.FindTeleportOut(1);
        if (TEnv != null)
        {
            mfEndPos = TEnv.OutOffset.x - 90 - m_Level.StartAngle;
        }
        else
            mfEndPos = 0;
        int iChildCount = PlayerRef.transform.parent.GetChildCount();
        for (int iChildIndex = 0; iChildIndex < iChildCount; ++iChildIndex)
        {
            GameObject kChild = PlayerRef.transform.parent.GetChild(iChildIndex).gameObject;
            if (kChild == PlayerRef.gameObject)
                continue;
            kChild.active = false;
        }
    }

    /// <summary>
    /// During the first phase the world rotation and music pitch fall linearly from full to zero,
    /// with pitch going from 1.0 down to 0.1. During the second phase the curve drives the level
    /// angle, pitch and a score that shrinks toward zero. At `m_DeathTotalTime` the runner
    /// respawns.
    /// </summary>
    void UpdateDeath()
    {
        mfDeathTime += Time.deltaTime;
        if (mfDeathTime < m_DeathTotalTime * m_DeathBreakRatio)
        {
            float fCoef = 1.0f - Mathf.Clamp01((mfDeathTime / (m_DeathTotalTime * m_DeathBreakRatio)));
            float fRotateCoef = (m_Revert ? -1.0f : 1.0f);
            float fRotateWorld = fCoef * fRotateCoef * (m_Speed + m_SpeedBonus) * Time.deltaTime;

            UpdateRotateWorld(fRotateWorld);

            m_MusicSource.pitch = 0.9f * fCoef + 0.1f;
        }
        else
        {
            // The phase-2 input is rescaled to the 0..1 range: with 3 s and a ratio of 0.25, t =
            // 1.5 gives (0.5 − 0.25) / 0.75 ≈ 0.33 and t = 3 gives 1. A curve output of 0.25 turns
            // a stored score of 1000 into 750.
            float fCoef = (Mathf.Clamp01(mfDeathTime / m_DeathTotalTime) - m_DeathBreakRatio) / (1.0f - m_DeathBreakRatio);
            fCoef = m_DeathRollback.Evaluate(fCoef);
            m_Level.Position = (mfEndPos - mfStartPos) * fCoef + mfStartPos;
            m_MusicSource.pitch = 0.9f * fCoef + 0.1f;

            mfScore = -m_fStartDeathScore * fCoef + m_fStartDeathScore;
            miCollectable = (int)(-m_iStartDeathCollectable * fCoef + m_iStartDeathCollectable);
        }

        if (mfDeathTime >= m_DeathTotalTime)
        {
            Spawn();
        }
    }

    /// <summary>
    /// Restores pitch and visibility, clears the score again, and reactivates every sibling object
    /// that `EnterDeath` deactivated.
    /// </summary>
    void ExitDeath(State _NextState)
    {
        mfScore = 0;
        miCollectable = 0;
        m_MusicSource.pitch = 1.0f;
        PlayerRef.gameObject.renderer.enabled = true;
        ResetScore();

        int iChildCount = PlayerRef.transform.parent.GetChildCount();
        for (int iChildIndex = 0; iChildIndex < iChildCount; ++iChildIndex)
        {
            GameObject kChild = PlayerRef.transform.parent.GetChild(iChildIndex).gameObject;
            if (kChild == PlayerRef.gameObject)
                continue;
            kChild.active = true;
        }
    }

    void ResetScore()
    {
        miCollectable = 0;
        mfScore = 0;
        mfBufferScore = 0;
    }

    /// <summary>
    /// Reads the destination ID from the collider just hit. It does nothing if that collider has no
    /// `EnvInfo` or the destination has no exit, and otherwise stores the exit's level angle and
    /// radius for the teleport state.
    /// </summary>
    void HitTeleport()
    {
        EnvInfo vEnv = m_LastObjCollide.GetComponent<EnvInfo>();
        if (vEnv == null)
            return;
        Environment TEnv = m_Level.FindTeleportOut(vEnv.IDDestination);
        if (TEnv == null)
            return;

        m_TargetPosY = -TEnv.OutOffset.y;
        m_TargetPosX = TEnv.OutOffset.x - 90 - m_Level.StartAngle;

		if( SFXSource != null && SFXPortal != null )
			SFXSource.PlayOneShot(SFXPortal);

        SetNextState(m_Teleport);
    }

    private void EnterTeleport(State _LastState)
    {
		HideNegateHUD();
        // Deactivates every child while keeping this object active, so that the state machine
        // continues to update.
        gameObject.SetActiveRecursively(false);
        gameObject.active = true;
    }

    /// <summary>
    /// Eases the level angle toward the target and lowers the pitch with the remaining distance;
    /// 180 degrees away gives a factor of 0.5 and a pitch of 0.55. When the angle reaches the
    /// target, the runner is placed at the exit radius.
    /// </summary>
    private void UpdateTeleport()
    {
        m_Level.Position = MathUtil.ProportionalInterpolation(m_Level.Position, m_TargetPosX, Time.deltaTime, 5, 20);
        float fCoef = 1.0f - Mathf.Clamp01(Mathf.Abs(m_Level.Position - m_TargetPosX) / 360.0f);
        m_MusicSource.pitch = 0.9f * fCoef + 0.1f;

        if (m_Level.Position == m_TargetPosX)
        {
            SetNextState(m_Run);
            Vector2 DirX = new Vector2(0.0f, m_TargetPosY);
            DirX = MathUtil.Rotate(DirX, MathUtil.Deg2Rad(m_Level.Position));

            transform.position = new Vector3(DirX.x, DirX.y, 0.0f);
            transform.rotation = Quaternion.LookRotation(Vector3.back, (-transform.position).normalized );
        }
    }

    void ExitTeleport(State _NextState)
    {
        m_MusicSource.pitch = 1.0f;
        gameObject.SetActiveRecursively(true);
    }

	public AudioClip SFXEndLevel = null;
    /// <summary>
    /// Saves a best score and a best collectable count for the level, but only when all three level
    /// keys already exist. The saved total is the run score plus the rounded collection ratio times
    /// the end bonus value: 7 of 10 collected gives 0.70 × `End_TotalBonusValue`.
    /// </summary>
    void HitEndLevel()
    {
        m_BonusFXPool.Reset();

		if( SFXSource != null && SFXEndLevel != null )
			SFXSource.PlayOneShot(SFXEndLevel);
        
        string mCurrentLevelID = "Level " + m_Level.CurrentLevel.ToString();

        if( PlayerPrefs.HasKey( mCurrentLevelID + " BestScore") == true 
        && PlayerPrefs.HasKey( mCurrentLevelID + " Current" ) == true
        && PlayerPrefs.HasKey( mCurrentLevelID + " Max" ) == true )
        {
            int mFinalScore = GetScore();
            float mBestScore = PlayerPrefs.GetFloat( mCurrentLevelID + " BestScore" );              //Store total score.
            int mHadCollectables = GetCollectable();
            int mBestCollectables = PlayerPrefs.GetInt( mCurrentLevelID + " Current" );

            bool mModifPref = false;

            float mCollectablesUI = mHadCollectables;
            float mCollectableStageCount = m_Level.GetCollectableCount();
            float mMaxScore = 1.0f;

            float mRawScore = mFinalScore * mMaxScore;
            float mCollectableScore = Mathf.Round( Mathf.Clamp01( mCollectablesUI / mCollectableStageCount ) * 100.0f ) / 100.0f * m_Game.End_TotalBonusValue;

            float mTotalScore = mRawScore + mCollectableScore;



            if( mBestScore < mTotalScore )
            {
                PlayerPrefs.SetFloat( mCurrentLevelID + " BestScore" , mTotalScore );
                mModifPref = true;
            }

            if( mBestCollectables < mHadCollectables )
            {
                PlayerPrefs.SetInt( mCurrentLevelID + " Current", mHadCollectables );
                mModifPref = true;
            }

            // Writes to disk only when one of the records improved.
            if( mModifPref == true )
            {
                PlayerPrefs.Save();
            }
        }



        if (m_Level.CurrentLevel + 1 < m_Level.Levels.Length)
        {
            miChangeToLevel = m_Level.CurrentLevel + 1;
        }

        SetNextState(m_ChangeLevel);
    }

	public AudioClip SFXTranpoline = null;
    /// <summary>
    /// A bounce object flips gravity at most once per frame, and is ignored if it is already
    /// inactive. It is then hidden by ID.
    /// </summary>
    void HitEnvColBonus()
    {
        if (m_LastObjCollide.active == false)
            return;
        if (m_LastBounce != m_SpawnFrame )
        {
			if( SFXSource != null && SFXTranpoline != null )
				SFXSource.PlayOneShot(SFXTranpoline);

            m_NegGravity = !m_NegGravity;
            m_LastBounce = m_SpawnFrame;
        }
        m_Level.HideByID(m_LastObjCollide.GetComponent<EnvInfo>().ID);
    }

	public AudioClip SFXRevert = null;
	public AudioClip SFXRevertOnce = null;
	public AudioClip SFXRevertAndBounce = null;
	public AudioClip SFXRevertAndBounceOnce = null;

    int iLastRevert = 0;
    float fLastRevertTime = 0.0f;
    /// <summary>
    /// Plays the clip that matches the two flags. It toggles the roll direction unless the same
    /// object triggered a toggle less than 3 s ago; a hit on object 7 at t = 10 blocks object 7
    /// until t = 13, while any other object toggles at once. It optionally bounces, and hides the
    /// object when `_bOnce` is set.
    /// </summary>
    void HitRevert(bool _bBounce, bool _bOnce)
    {
        int iEnvID = m_LastObjCollide.GetComponent<EnvInfo>().ID;

        if( SFXSource != null )
        {
            if( _bBounce == false && _bOnce == false && SFXRevert != null )
                SFXSource.PlayOneShot(SFXRevert);
            if( _bBounce == false && _bOnce == true && SFXRevertOnce != null )
                SFXSource.PlayOneShot(SFXRevertOnce);
            if( _bBounce == true && _bOnce == false && SFXRevertAndBounce != null )
                SFXSource.PlayOneShot(SFXRevertAndBounce);
            if( _bBounce == true && _bOnce == true && SFXRevertAndBounceOnce != null )
                SFXSource.PlayOneShot(SFXRevertAndBounceOnce);
        }

        if( iLastRevert != iEnvID || fLastRevertTime < Time.time )
        {
            // The indicator moves to +20 when switching into reverse and to −20 when switching
            // back, based on the direction before the toggle.
            mFXTop.transform.localPosition = new Vector3(!m_Revert ? 20.0f : -20.0f, 16.17f, 44.8f);

            // Revert Rotation
            m_Revert = !m_Revert;
            iLastRevert = iEnvID;

            fLastRevertTime = Time.time + 3.0f;
        }

        // Do Bounce
        if (_bBounce == true && m_LastBounce != m_SpawnFrame)
        {

            m_NegGravity = !m_NegGravity;
            m_LastBounce = m_SpawnFrame;
        }

        // Hide next time function
        if (_bOnce == true)
        {
            m_Level.HideByID(m_LastObjCollide.GetComponent<EnvInfo>().ID);
        }
    }

    /// <summary>
    /// Starts the overcharge timer, sets the blink to begin on the colour opposite the current one,
    /// and shows the first speed texture.
    /// </summary>
    void EnterNegExplode(State _LastState)
    {
        m_TimerExplode = 0;
        m_FlipColor = !m_IsRed;
        PlayerRef.renderer.sharedMaterial.mainTexture = PlayerTextureBySpeed[0];
        miLastTexture = 0;

		if( SFXSource != null && SFXOvercharge != null )
			SFXSource.PlayOneShot(SFXOvercharge);
    }

    /// <summary>
    /// The material alternates between the red and blue base colours on every update. The runner
    /// can still swap out of the overlap, while the world keeps turning without collision movement.
    /// After `m_TimeBeforeExplode` seconds, 1.5 by default, the runner dies.
    /// </summary>
    void UpdateNegExplode()
    {
        m_TimerExplode += Time.deltaTime;
        if (m_FlipColor == true)
            PlayerRef.gameObject.renderer.sharedMaterial.color = matRedColor;
        else
            PlayerRef.gameObject.renderer.sharedMaterial.color = matBlueColor;

        m_FlipColor = !m_FlipColor;

        if ( ( m_Game.GetSideControl() == false && Input.GetKeyDown(KeyCode.LeftControl) == true
        || ( m_Game.GetSideControl() == true && Input.GetKeyDown(KeyCode.Space) == true ) ) )
        {
            SwapColor();
        }

        for( int lI = 0 ; lI < Input.touchCount ; lI++ )
        {
            Touch mTouch = Input.touches[lI];

            Vector2 vPos = mTouch.position;
            // Only the colour side of the lower half is read here; this is the right half by
            // default and is mirrored with side control.
            if( ( vPos.y / Screen.height ) < 0.5f )
            {
                if( mTouch.phase == TouchPhase.Began )
                {
                    bool bSwapSide;

                    if( m_Game.GetSideControl() == false )
                    {
                        bSwapSide = mTouch.position.x / Screen.width >= 0.5f;
                    }
                    else
                    {
                        bSwapSide = mTouch.position.x / Screen.width < 0.5f;
                    }

                    if( bSwapSide == true )
                    {
                        SwapColor();
                    }
                }
            }
        }

        float fRotateWorld = (m_Revert ? -1.0f : 1.0f) * (m_Speed + m_SpeedBonus) * Time.deltaTime;
        UpdateRotateWorld(fRotateWorld);

        // `UpdateMove` does not run in this state, so the limits are checked against the last
        // offset and radius it stored.
        UpdateKillByLimit();
        if (m_TimerExplode >= m_TimeBeforeExplode)
        {
            SetNextState(m_Death);
        }
    }

    void ExitNegExplode(State _NextState)
    {
        ;
    }

    private float m_SpeedBonus = 0.0f;
    private GameManager m_Game = null;

    /// <summary>
    /// Moves the speed bonus toward its maximum while boosting and eases it back toward 0
    /// otherwise. The bonus also rescales gravity: a base of 30 with a bonus of 15 gives a scale of
    /// 1.5.
    /// </summary>
    void UpdateBoost(bool _bBoost)
    {
        if (_bBoost == true)
        {
            m_SpeedBonus = MathUtil.LinearInterpolation(m_SpeedBonus, m_MaxBoostSpeed, m_AccelBoostSpeed, Time.deltaTime);
        }
        else
        {
            m_SpeedBonus = MathUtil.ProportionalInterpolation(m_SpeedBonus, 0, Time.deltaTime, m_BreakBoostSpeed, 0.25f);
        }

        if (m_GravityProportionalToSpeed == true)
        {
            m_GravityScale = (m_Speed + m_SpeedBonus) / m_Speed;
        }
    }
    //Score
    public GameObject mHUDNegate = null;
    public string mHUDNegateAnimShow = null;
    public string mHUDNegateAnimLoop = null;
    public string mHUDNegateAnimHide = null;

    /// <summary>
    /// Off-centre amount accumulated by `UpdateRotateWorld`; it must pass 1 before the penalty HUD
    /// appears.
    /// </summary>
    float mfBufferScore = 0;
    GameObject mShowedHUDNegate = null;

    GameObject mFXTop = null;

    int iFrameIndex;

    public AudioSource SFXSource = null;

    public AudioClip SFXOvercharge = null;
    public AudioClip SFXDeath = null;
    public AudioClip SFXChangeColor = null;
    public AudioClip SFXStartJump = null;
    public AudioClip SFXLandingJump = null;
    public AudioClip SFXBlocked = null;
    public AudioClip SFXBonus = null;
    public AudioClip SFXPortal = null;

    /// <summary>
    /// Resets run flags and shows the end screen. It then prepares a slide of the level angle from
    /// its current value to the level size minus 270 degrees, played by `UpdateChangeLevel`.
    /// </summary>
    void EnterChangeLevel(State _LastState)
    {
        mfBufferScore = 0;
        HideNegateHUD();

        gameObject.SetActiveRecursively(false);
        gameObject.active = true;

        m_bContinue = false;
        m_bRestart = false;
        m_bWait = false;

        m_fBreakJumpTime = 0;
        m_fBreakColorTime = 0;
        m_bWantJump = false;

        mFXTop.transform.localPosition = new Vector3(-20.0f, 16.17f, 44.8f);

        m_Revert = false;
        m_SpeedBonus = 0;
        m_IsRed = true;
        m_NegGravity = true;
        m_SpawnFrame = 0;

        m_Game.ShowEndScreen();

        m_fBoostSpeed = 0;
        m_fStartWorld = m_Level.Position;
        m_fEndWorld = m_Level.GetLevelSize() - 270.0f;

        m_bWaitLoadingChangeLevel = false;
        m_FixEndLevelPos = false;
    }

    bool m_bContinue = false;
    bool m_bRestart = false;
    bool m_bWait = false;
    bool m_bWaitLoadingChangeLevel = false;
    bool m_FixEndLevelPos = false;

    public float DelayEndScreen = 0.5f;

    /// <summary>
    /// Waits for the Continue or Restart flag. Continue loads `miChangeToLevel`; Restart sets the
    /// level angle back to 0. Once the level reports loaded, the runner is placed as in `Spawn` and
    /// waits 5 updates before running. Until then the level slides over 0.5 s.
    /// </summary>
    void UpdateChangeLevel()
    {
        if( m_bWaitLoadingChangeLevel == false ) //Not in level load
        {
            if( m_bContinue == true || m_bRestart == true )
            {
                if( m_bContinue == true )
                {
                    m_Level.CurrentLevel = miChangeToLevel;
                    m_Level.Refresh();
                }
                else if( m_bRestart == true )
                {
                    m_Level.Position = 0; //Replay Level by moving camera
                }

                m_bWaitLoadingChangeLevel = true;
            }
        }

        if( m_bWaitLoadingChangeLevel == true && m_Level.IsLoaded == true )
        {
            //Reset player to first level
            Environment TEnv = m_Level.FindTeleportOut(1);
            if (TEnv != null)
            {
                Vector2 vPos = new Vector2(0.0f, -TEnv.OutOffset.y);
                vPos = MathUtil.Rotate(vPos, MathUtil.Deg2Rad(TEnv.OutOffset.x + m_Level.StartAngle + 180) );
                
                transform.position = new Vector3(vPos.x, vPos.y, 0.0f);
                transform.rotation = Quaternion.LookRotation(Vector3.back, (-transform.position).normalized );
                m_Level.Spawn(TEnv.OutOffset.x - 90 - m_Level.StartAngle);
            }
            else
            {
                transform.position = new Vector3(0.0f, -25.0f, 0.0f);
                transform.rotation = Quaternion.LookRotation(Vector3.back, (-transform.position).normalized );
                m_Level.Spawn(0);
            }

            m_bWaitLoadingChangeLevel = false;
            m_bContinue = false;
            m_bRestart = false;

            miWaitFrame = 5;
            m_bWait = true;
        }

        if (m_bWait == true)
        {
            // The counter is also decremented in the update that set it, so run starts on the
            // fifth update counted from there.
            miWaitFrame--;
            if (miWaitFrame <= 0)
            {
                SetNextState(m_Run);
            }
        }
        else
        {
            m_fBoostSpeed += Time.deltaTime;
            // The slide lasts 0.5 s. `FinishBlendEndLevel` is called on every update once
            // `DelayEndScreen + 0.5` seconds have passed, which is 1.0 s by default.
            float fCoef = Mathf.Clamp01(m_fBoostSpeed / 0.5f);

            if( m_FixEndLevelPos == false )
            {
                m_Level.Position = (m_fEndWorld - m_fStartWorld) * fCoef + m_fStartWorld;
            }

            if( fCoef == 1.0f )
                m_FixEndLevelPos = true;

            if (m_fBoostSpeed > DelayEndScreen + 0.5f)
            {
                m_Game.FinishBlendEndLevel();
            }
        }
    }

    void ExitChangeLevel(State _NextState)
    {
        gameObject.SetActiveRecursively(true);
        ResetScore();
    }

    /// <summary>
    /// Pulses the colour: time divided by `m_ColorCurveTime` is wrapped to its fractional part, so
    /// at 7.5 s with 3 s cycles the curve is sampled at 0.5. The result is added to each base
    /// channel, clamped, and written to the shared materials of the runner and every added object.
    /// </summary>
    void UpdateColor()
    {
        mfColorTime += Time.deltaTime;

        float fCoef = (mfColorTime / m_ColorCurveTime);

        float fIntensity = m_ColorIntensity.Evaluate(fCoef - Mathf.Floor(fCoef));
        Color vColor;

        if (m_IsRed == true)
        {
            vColor = new Color(Mathf.Clamp01(matRedColor.r + fIntensity),
            Mathf.Clamp01(matRedColor.g + fIntensity),
            Mathf.Clamp01(matRedColor.b + fIntensity));
        }
        else
        {
            vColor = new Color(Mathf.Clamp01(matBlueColor.r + fIntensity),
            Mathf.Clamp01(matBlueColor.g + fIntensity),
            Mathf.Clamp01(matBlueColor.b + fIntensity));
        }

        PlayerRef.gameObject.renderer.sharedMaterial.color = vColor;

        foreach (GameObject vObj in AddObjectToPlayer)
        {
            vObj.renderer.sharedMaterial.color = vColor;
        }

    }

    /// <summary>
    /// Called from outside; `UpdateChangeLevel` reads the flag on its next update.
    /// </summary>
    public void Continue()
    {
        m_bContinue = true;
    }

    public void Restart()
    {
        m_bRestart = true;
    }

    /// <summary>
    /// Goes to the menu state; its enter method resets the level and places the runner.
    /// </summary>
    public void ExitToMenu()
    {
        SpawnMenu();
    }

    /// <summary>
    /// Level angles for the end-level slide and the seconds elapsed since it started.
    /// </summary>
    public float m_fStartWorld = 0;
    public float m_fEndWorld = 0;
    public float m_fBoostSpeed = 0;

    /// <summary>
    /// Score and collectable count saved at death; the rewind scales them down toward zero.
    /// </summary>
    private float m_fStartDeathScore = 0;
    private int m_iStartDeathCollectable = 0;
}
