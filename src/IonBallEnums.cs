namespace IonBall
{
    public enum CompositeType
    {
        HUD,
        GameOver
    }

    /// <summary>
    /// Member values are implicit and follow declaration order, so inserting or reordering a member
    /// changes the number behind every member after it.
    /// </summary>
    public enum ControllerGlyph
    {
        A,
        X,
        Y,
        B,
        LT,
        RT,
        LB,
        RB,
        LStick,
        RStick,
        DPad,
        Start,
        Back,
        Up,
        Right,
        Down,
        Left,
        CurveArrowRight,
        CurveArrowLeft,
        PressA
    }

    /// <summary>
    /// Members are distinct powers of two, so several arrows can be combined with bitwise OR and
    /// tested with AND. For example, Up | Right is 3 and Down | Left is 12.
    /// </summary>
    public enum ControllerArrow
    {
        /// <summary>
        /// None is zero: the empty combination and the value an unassigned ControllerArrow field
        /// holds.
        /// </summary>
        None = 0,
        Up = 1,
        Right = 2,
        Down = 4,
        Left = 8
    }

    public enum FadeDirection
    {
        /// <summary>
        /// Fading in means that black is faded out.
        /// </summary>
        In,

        /// <summary>
        /// Fading out means that black is faded in.
        /// </summary>
        Out
    }

	/// <summary>
	/// Implicit values run in declaration order, from StartGame as zero to Transitioning as seven.
	/// </summary>
	public enum GameMode
	{
		StartGame,
		StartingSequence,
		Playing,
		NewPlatform,
		LevelComplete,
        LevelEndSequence,
		GameOver,
        Transitioning
	}

	/// <summary>
	/// Enumeration of all available particle effects.
	/// </summary>
	public enum ParticleEffect
	{
		/// <summary>
		/// Null is the zero member, so it is the value an unassigned ParticleEffect field holds.
		/// </summary>
		Null,
        HazardExplosion,
		BulbSparksBlue,
		BulbSparksOrange,
        LostBall,
        BossExplosion,
        PlatformShield,
        BallSmashed,
        Freeze,
        IonBall,
        SecondChance,
        TitleMenuButton,
        TitleBallSparks,
        ExtraLife,
        BallTrail,
        ProjectileTrail,
        BossSparks,
        ScoreBonus,
        ProjectileHitShield,
        HazardCollide
	}

    /// <summary>
    /// Enumeration of all available localised scene fonts.
    /// </summary>
    public enum SceneFont
	{
        /// <summary>
        /// Each member selects a font through Manager.Fonts, as the loading and message box scenes
        /// do.
        /// </summary>
        MenuItem_HeaderFont,
        MenuFont_Main,
        Game_HudDigits,
        Game_HudDigitsLarge,
        Game_HudTVDigits,
        Scene_HeaderFont,
        ShopTitle,
        ShopDescription,
        ShopUpgrade,
        ShopDigits,
        ShopDigitsRed,
        EndSequence
	}

    /// <summary>
	/// Enumeration of possible states used in the scene management.
	/// </summary>
	public enum SceneState
	{
		/// <summary>
		/// A scene is transitioning on and is not yet active.
		/// </summary>
		TransitionOn,

		/// <summary>
		/// The scene is active.
		/// </summary>
		Active,

		/// <summary>
		/// A scene is transitioning off and will be removed from the scene manager.
		/// </summary>
		TransitionOff
	}

	/// <summary>
	/// Enumeration of all possible transition styles.
	/// </summary>
	public enum SceneTransitionStyle
	{
		/// <summary>
		/// No transitional scene effect required.
		/// </summary>
		None,

		/// <summary>
		/// Text items fade into the backround to reveal the scene beneath.
		/// </summary>
		ItemFade,

		/// <summary>
		/// Slide top to bottom.
		/// </summary>
		SlideTopToBottom,

        /// <summary>
        /// Slide right to left.
        /// </summary>
	    SlideRightToLeft,

        /// <summary>
        /// Slide left to right.
        /// </summary>
	    SlideLeftToRight,

        /// <summary>
        /// Slide bottom to top.
        /// </summary>
	    SlideBottomToTop
	}

    /// <summary>
    /// Available types of sequence command.
    /// </summary>
    public enum SequenceCommandType
    {
        /// <summary>
        /// Chnage the position of the object.
        /// </summary>
        Move,

        /// <summary>
        /// Changes the aspect ratio of the object.
        /// </summary>
        Scale,

        /// <summary>
        /// Play a sound.
        /// </summary>
        PlaySound
    }

    /// <summary>
    /// Enumeration of sequence keys that are fired during game play.
    /// </summary>
    public enum SequenceKey
    {
        NewPlatform,

        LightOrangeBulb,
        LightBlueBulb,

        LightOrangeBulbSmall,
        LightBlueBulbSmall,

        ExtinguishOrangeBulb,
        ExtinguishBlueBulb,

        LightLeftWall,
        DimLeftWall,

        LightRightWall,
        DimRightWall,

        LightEnergyBarrier,
        DimEnergyBarrier,

        ScaleInEnergyBar,
        ScaleOutEnergyBar,

        GameOver,

        SwapLevelBossInfo,
        SwapBossLevelInfo,

        InitialScreen
    }

    /// <summary>
    /// Enumeration of all available sound 
    /// </summary>
    public enum SoundEffectType
    {
        /// <summary>
        /// None is the zero member, so it is the default of an unassigned SoundEffectType field.
        /// </summary>
        None,

        HitBrick,
        HitPlatform,
        HitWall,
        SmashBrick,
        PlatformDoor_Down,
        PlatformEjected,
        PlatformDoor_Up,
        LostBall,
        XPBonusUp,
        ExtinguishBulb,
        HitEnergyBarrier,
        MutatorOn,
        MutatorOff,
        HitHazard,
        BossMoveStart,
        BossMoveEnd,
        BossLaserFire,
        BossCannonRotate,
        BossHit,
        BossExplosion,
        PlatformShieldHit,

        MetallicHit,
        GameOver,
        BigExplosion,
        SwitchClick,
        Buzz,
        SecondChance,
        Clang,
        ExtraLife,
        Upgrade,
        Intro,

        BallSmashed,
        ScoreBonus,
        ProjectileHitShield,
        HazardCollide
    }

    /// <summary>
    /// Enumeration of sound layer sets.
    /// </summary>
    public enum SoundLayerSetType
    {
        LevelAmbient,
        BossAmbient,
        Titles,
        EndSequence
    }

    /// <summary>
    /// Implicit values run from NewGame as zero to Quit as eight, in declaration order.
    /// </summary>
    public enum TitleMenu
    {
        NewGame,
        ContinueGame,
        Difficulty,
        ControllerHints,
        AutoAssist,
        AmbienceVolume,
        EffectsVolume,
        CreditSequence,
        Quit
    }
}
