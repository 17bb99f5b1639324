using System;
using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
	/// <summary>
	/// Events the engine raises for the scenes, and the controls the scenes send to the engine.
	/// </summary>
	public static class EventManager
	{
		#region Event args
		/// <summary>
		/// Event args naming the object that raised the event.
		/// </summary>
		public class IBEventArgs : EventArgs
		{
			/// <summary>
			/// The raisers always pass null as the event sender, so the object that raised an event
			/// travels here instead.
			/// </summary>
			private IBObject m_Sender;

			/// <summary>
			/// Creates the event args.
			/// </summary>
			/// <param name="sender">The object that raised the event</param>
			public IBEventArgs(IBObject sender)
			{
				m_Sender = sender;
			}

			/// <summary>
			/// Gets the object that raised the event.
			/// </summary>
			public IBObject Sender
			{
				get { return m_Sender; }
			}
		}

		/// <summary>
		/// Event args of a life lost or gained.
		/// </summary>
		public class LifeStatusChangeEventArgs : EventArgs
		{
			/// <summary>
			/// False means an extra life.
			/// </summary>
			private bool m_LifeLost;
			private Vector2 m_PlatformPosition;

			/// <summary>
			/// Creates the event args.
			/// </summary>
			/// <param name="lifeLost">True for a life lost, false for an extra life</param>
			/// <param name="platformPosition">Where the platform was</param>
			public LifeStatusChangeEventArgs(bool lifeLost, Vector2 platformPosition)
			{
				m_LifeLost = lifeLost;
				m_PlatformPosition = platformPosition;
			}

			/// <summary>
			/// Gets whether a life was lost (false: an extra life).
			/// </summary>
			public bool LifeLost
			{
				get { return m_LifeLost; }
			}

			/// <summary>
			/// Gets where the platform was.
			/// </summary>
			public Vector2 PlatformPosition
			{
				get { return m_PlatformPosition; }
			}
		}

		/// <summary>
		/// Event args of score added.
		/// </summary>
		public class ScoreAddedEventArgs : EventArgs
		{
		}

		/// <summary>
		/// Event args of a ball collision.
		/// </summary>
		public class BallCollisionEventArgs : IBEventArgs
		{
			private IBObject m_CollidedWith;
			/// <summary>
			/// Wall codes: 0 left, 1 top, 2 right, 3 the energy barrier. ProjectileHitWallEventArgs
			/// uses the same numbers, but only 0 and 2.
			/// </summary>
			private int m_WallHit;

			/// <summary>
			/// Creates the event args.
			/// </summary>
			/// <param name="sender">The ball</param>
			/// <param name="collidedWith">The object hit, null for a wall</param>
			/// <param name="wallHit">The wall hit: 0 left, 1 top, 2 right, 3 the energy barrier</param>
			public BallCollisionEventArgs(IBObject sender, IBObject collidedWith, int wallHit)
				: base(sender)
			{
				m_CollidedWith = collidedWith;
				m_WallHit = wallHit;
			}

			/// <summary>
			/// Gets the object hit, null for a wall.
			/// </summary>
			public IBObject CollidedWith
			{
				get { return m_CollidedWith; }
			}

			/// <summary>
			/// Gets the wall hit: 0 left, 1 top, 2 right, 3 the energy barrier.
			/// </summary>
			public int WallHit
			{
				get { return m_WallHit; }
			}
		}

		/// <summary>
		/// Event args of a projectile hitting a wall.
		/// </summary>
		public class ProjectileHitWallEventArgs : IBEventArgs
		{
			private int m_WallHit;

			/// <summary>
			/// Creates the event args.
			/// </summary>
			/// <param name="sender">The projectile</param>
			/// <param name="wallHit">The wall hit: 0 left, 2 right</param>
			public ProjectileHitWallEventArgs(IBObject sender, int wallHit)
				: base(sender)
			{
				m_WallHit = wallHit;
			}

			/// <summary>
			/// Gets the wall hit: 0 left, 2 right.
			/// </summary>
			public int WallHit
			{
				get { return m_WallHit; }
			}
		}

		/// <summary>
		/// Event args of a brick hit.
		/// </summary>
		public class BrickHitEventArgs : EventArgs
		{
			private bool m_Smashed;
			/// <summary>
			/// Lets several smashes at once play a single sound.
			/// </summary>
			private bool m_NoSound;

			/// <summary>
			/// Creates the event args.
			/// </summary>
			/// <param name="smashed">Whether the brick was smashed</param>
			/// <param name="noSound">Whether the smash is silent (one of several at once)</param>
			public BrickHitEventArgs(bool smashed, bool noSound)
			{
				m_Smashed = smashed;
				m_NoSound = noSound;
			}

			/// <summary>
			/// Gets whether the brick was smashed.
			/// </summary>
			public bool Smashed
			{
				get { return m_Smashed; }
			}

			/// <summary>
			/// Gets whether the smash is silent.
			/// </summary>
			public bool NoSound
			{
				get { return m_NoSound; }
			}
		}

		/// <summary>
		/// Event args of a sound to play.
		/// </summary>
		public class PlaySoundEventArgs : EventArgs
		{
			private SoundEffectType m_Sound;

			/// <summary>
			/// Creates the event args.
			/// </summary>
			/// <param name="sound">The sound</param>
			public PlaySoundEventArgs(SoundEffectType sound)
			{
				m_Sound = sound;
			}

			/// <summary>
			/// Gets the sound.
			/// </summary>
			public SoundEffectType Sound
			{
				get { return m_Sound; }
			}
		}

		/// <summary>
		/// Event args of a boss hit.
		/// </summary>
		public class BossHitEventArgs : IBEventArgs
		{
			/// <summary>
			/// Creates the event args.
			/// </summary>
			/// <param name="sender">The boss</param>
			public BossHitEventArgs(IBObject sender)
				: base(sender)
			{
			}
		}
		#endregion

		#region Fields
		/// <summary>
		/// Must be set through Engine before any control is called; the controls use it without a
		/// null check. The events are static, so handlers stay attached, and their owners stay
		/// reachable, until they are removed.
		/// </summary>
		private static IBEngine m_Engine;
		#endregion

		#region Events
		/// <summary>
		/// Raised when the engine has started a level: play begins.
		/// </summary>
		public static event EventHandler LevelStarted;

		/// <summary>
		/// Raised when the engine has begun the start sequence of a level.
		/// </summary>
		public static event EventHandler LevelSequenceStarted;

		/// <summary>
		/// Raised when the level is over and its XP counted.
		/// </summary>
		public static event EventHandler LevelFinished;

		/// <summary>
		/// Raised when the last brick of the level has gone.
		/// </summary>
		public static event EventHandler LevelEndSequence;

		/// <summary>
		/// Raised when XP was gained or the time bonus was lost.
		/// </summary>
		public static event EventHandler XPGained;

		/// <summary>
		/// Raised when a boss level has begun.
		/// </summary>
		public static event EventHandler BossLevelStart;

		/// <summary>
		/// Raised when the last level of the demo is over.
		/// </summary>
		public static event EventHandler DemoFinished;

		/// <summary>
		/// Raised when a life was lost or gained.
		/// </summary>
		public static event EventHandler<LifeStatusChangeEventArgs> LifeStatusChange;

		/// <summary>
		/// Raised when score was added.
		/// </summary>
		public static event EventHandler<ScoreAddedEventArgs> ScoreAdded;

		/// <summary>
		/// Raised when a ball bounced off a wall, the platform or an object.
		/// </summary>
		public static event EventHandler<BallCollisionEventArgs> BallCollided;

		/// <summary>
		/// Raised when a brick was hit or smashed.
		/// </summary>
		public static event EventHandler<BrickHitEventArgs> BrickHit;

		/// <summary>
		/// Raised when the platform caught a mutator (sender: the mutator).
		/// </summary>
		public static event EventHandler<IBEventArgs> MutatorCaught;

		/// <summary>
		/// Raised when the running mutator has run out (sender: the platform).
		/// </summary>
		public static event EventHandler<IBEventArgs> MutatorLost;

		/// <summary>
		/// Raised when the running mutator was set back by another or by a lost platform (sender: the platform).
		/// </summary>
		public static event EventHandler<IBEventArgs> MutatorReset;

		/// <summary>
		/// Raised when an object has a sound to play.
		/// </summary>
		public static event EventHandler<PlaySoundEventArgs> PlaySound;

		/// <summary>
		/// Raised when the boss has no hit points left and explodes (sender: the boss).
		/// </summary>
		public static event EventHandler<IBEventArgs> BossDestructionSequence;

		/// <summary>
		/// Raised when a ball has hit the boss.
		/// </summary>
		public static event EventHandler<BossHitEventArgs> BossHit;

		/// <summary>
		/// Raised when the boss explosion is over (sender: the boss).
		/// </summary>
		public static event EventHandler<IBEventArgs> BossLevelCompleted;

		/// <summary>
		/// Raised when a shield of the platform took a projectile (sender: the platform).
		/// </summary>
		public static event EventHandler<IBEventArgs> ProjectileHitPlatformShield;

		/// <summary>
		/// Raised when a projectile hit a side wall.
		/// </summary>
		public static event EventHandler<ProjectileHitWallEventArgs> ProjectileHitWall;

		/// <summary>
		/// Raised when a new platform is in play (sender: the platform).
		/// </summary>
		public static event EventHandler<IBEventArgs> PlatformReset;

		/// <summary>
		/// Raised when a ball was smashed (sender: the ball).
		/// </summary>
		public static event EventHandler<IBEventArgs> BallSmashed;

		/// <summary>
		/// Raised when the platform changed its look (sender: the platform).
		/// </summary>
		public static event EventHandler<IBEventArgs> PlatformStateChanged;

		/// <summary>
		/// Raised when a ball destroyed a mechanoid (sender: the mechanoid).
		/// </summary>
		public static event EventHandler<IBEventArgs> HazardDestroyed;

		/// <summary>
		/// Raised when an ion ball discharged into the bricks (sender: the brick it struck).
		/// </summary>
		public static event EventHandler<IBEventArgs> IonBall;

		/// <summary>
		/// Raised when the platform made a ball a second-chance ball (sender: the ball).
		/// </summary>
		public static event EventHandler<IBEventArgs> SecondChance;

		#endregion

		#region Controls
		/// <summary>
		/// Gets or sets the engine the controls go to.
		/// </summary>
		internal static IBEngine Engine
		{
			// Internal, so only this assembly can set the engine.
			get { return m_Engine; }
			set { m_Engine = value; }
		}

		/// <summary>
		/// Moves the platform.
		/// </summary>
		/// <param name="target">With PlatformMoveType.Rate: pixels per frame (at 60 frames per second), negative to the left</param>
		/// <param name="moveType">How the target is meant</param>
		public static void MovePlatformToTarget(float target, PlatformMoveType moveType)
		{
			// The target goes straight to the engine; moveType is not passed on.
			m_Engine.MovePlatform(target);
		}

		/// <summary>
		/// Releases the balls held on the platform.
		/// </summary>
		/// <param name="power">Trigger pressure, negative for the left trigger; a high pressure gives a low angle</param>
		public static void ReleaseBallsFromPlatform(float power)
		{
			// The power goes straight to the engine. Its sign picks the trigger.
			m_Engine.ReleaseBalls(power);
		}
		#endregion

		#region Raisers
		/// <summary>
		/// Each raiser does nothing when no handler is attached, and it always passes null as the
		/// sender.
		/// </summary>
		internal static void OnLevelStarted()
		{
			if (LevelStarted != null)
			{
				// EventArgs.Empty is a single shared instance.
				LevelStarted(null, EventArgs.Empty);
			}
		}

		internal static void OnLevelSequenceStarted()
		{
			if (LevelSequenceStarted != null)
			{
				LevelSequenceStarted(null, EventArgs.Empty);
			}
		}

		internal static void OnLevelFinished()
		{
			if (LevelFinished != null)
			{
				LevelFinished(null, EventArgs.Empty);
			}
		}

		internal static void OnLevelEndSequence()
		{
			if (LevelEndSequence != null)
			{
				LevelEndSequence(null, EventArgs.Empty);
			}
		}

		internal static void OnXPGained()
		{
			if (XPGained != null)
			{
				XPGained(null, EventArgs.Empty);
			}
		}

		internal static void OnBossLevelStart()
		{
			if (BossLevelStart != null)
			{
				BossLevelStart(null, EventArgs.Empty);
			}
		}

		internal static void OnDemoFinished()
		{
			if (DemoFinished != null)
			{
				DemoFinished(null, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Every handler receives the same args instance.
		/// </summary>
		internal static void OnLifeStatusChange(LifeStatusChangeEventArgs e)
		{
			if (LifeStatusChange != null)
			{
				LifeStatusChange(null, e);
			}
		}

		internal static void OnScoreAdded(ScoreAddedEventArgs e)
		{
			if (ScoreAdded != null)
			{
				ScoreAdded(null, e);
			}
		}

		/// <summary>
		/// Raised on every bounce: walls, the platform and objects.
		/// </summary>
		internal static void OnBallCollided(BallCollisionEventArgs e)
		{
			if (BallCollided != null)
			{
				BallCollided(null, e);
			}
		}

		internal static void OnBrickHit(BrickHitEventArgs e)
		{
			if (BrickHit != null)
			{
				BrickHit(null, e);
			}
		}

		internal static void OnMutatorCaught(IBEventArgs e)
		{
			if (MutatorCaught != null)
			{
				MutatorCaught(null, e);
			}
		}

		internal static void OnMutatorLost(IBEventArgs e)
		{
			if (MutatorLost != null)
			{
				MutatorLost(null, e);
			}
		}

		internal static void OnMutatorReset(IBEventArgs e)
		{
			if (MutatorReset != null)
			{
				MutatorReset(null, e);
			}
		}

		internal static void OnPlaySound(PlaySoundEventArgs e)
		{
			if (PlaySound != null)
			{
				PlaySound(null, e);
			}
		}

		internal static void OnBossDestructionSequence(IBEventArgs e)
		{
			if (BossDestructionSequence != null)
			{
				BossDestructionSequence(null, e);
			}
		}

		internal static void OnBossHit(BossHitEventArgs e)
		{
			if (BossHit != null)
			{
				BossHit(null, e);
			}
		}

		internal static void OnBossLevelCompleted(IBEventArgs e)
		{
			if (BossLevelCompleted != null)
			{
				BossLevelCompleted(null, e);
			}
		}

		internal static void OnProjectileHitPlatformShield(IBEventArgs e)
		{
			if (ProjectileHitPlatformShield != null)
			{
				ProjectileHitPlatformShield(null, e);
			}
		}

		internal static void OnProjectileHitWall(ProjectileHitWallEventArgs e)
		{
			if (ProjectileHitWall != null)
			{
				ProjectileHitWall(null, e);
			}
		}

		internal static void OnPlatformReset(IBEventArgs e)
		{
			if (PlatformReset != null)
			{
				PlatformReset(null, e);
			}
		}

		internal static void OnBallSmashed(IBEventArgs e)
		{
			if (BallSmashed != null)
			{
				BallSmashed(null, e);
			}
		}

		internal static void OnPlatformStateChanged(IBEventArgs e)
		{
			if (PlatformStateChanged != null)
			{
				PlatformStateChanged(null, e);
			}
		}

		internal static void OnHazardDestroyed(IBEventArgs e)
		{
			if (HazardDestroyed != null)
			{
				HazardDestroyed(null, e);
			}
		}

		/// <summary>
		/// Inside this class, the name IonBall means this event, not the namespace, because member
		/// lookup comes first; qualify namespace names with global:: here.
		/// </summary>
		internal static void OnIonBall(IBEventArgs e)
		{
			if (IonBall != null)
			{
				IonBall(null, e);
			}
		}

		internal static void OnSecondChance(IBEventArgs e)
		{
			if (SecondChance != null)
			{
				SecondChance(null, e);
			}
		}
		#endregion
	}
}
