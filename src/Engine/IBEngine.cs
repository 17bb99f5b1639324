using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
	/// <summary>
	/// The game engine: levels, platform, balls, bricks, mutators, mechanoids, bosses, score and XP.
	/// </summary>
	public class IBEngine
	{
		#region Constants
		/// <summary>
		/// Number of levels of the game.
		/// </summary>
		public const int TotalLevels = 35;

		/// <summary>
		/// Every this many levels comes a boss level.
		/// </summary>
		public const int BaseBossLevel = 5;

		/// <summary>
		/// Levels the demo plays in trial mode (up to and including the first boss).
		/// </summary>
		private const int DemoLevels = BaseBossLevel;

		private const int StartLives = 3;
		private const double LevelStartTime = 2.0;
		private const double LevelEndTime = 2.0;
		private const float PlatformBottomGap = 48.0f;
		/// <summary>
		/// A ball moves at most this far between collision checks, so it can't pass through a brick
		/// in one frame.
		/// </summary>
		private const float MaxStep = 4.0f;
		/// <summary>
		/// Release angles are from straight up: no power gives 15 degrees, full power 70.
		/// </summary>
		private const float MinReleaseAngle = 15.0f;
		private const float MaxReleaseAngle = 70.0f;
		/// <summary>
		/// Degrees from straight up at the platform's edges.
		/// </summary>
		private const float MaxBounceAngle = 60.0f;
		/// <summary>
		/// Pixels above the bottom of the play area where descending balls slow.
		/// </summary>
		private const float AssistZone = 220.0f;
		private const int BrickTop = 60;

		private const int BrickHitScore = 10;
		private const int BrickSmashScore = 100;
		private const int BrickXP = 2;
		private const int SkillShotXP = 3;
		private const int PerfectXP = 25;
		private const int TimeBonusXP = 30;
		/// <summary>
		/// The 30 XP time bonus falls evenly over these seconds, e.g. 45 seconds left gives 15.
		/// </summary>
		private const double TimeBonusTime = 90.0;

		private const float MutatorFallSpeed = 150.0f;
		private const double PositiveMutatorTime = 10.0;
		private const double NegativeMutatorTime = 4.0;

		private const double HazardInterval = 20.0;
		private const int MaxHazards = 2;
		private const float HazardSpeed = 90.0f;
		private const int HazardScore = 250;
		private const int HazardXP = 5;

		private const int BlossomPieces = 8;
		private const float BlossomPieceSpeed = 180.0f;
		/// <summary>
		/// Only the first three projectile slots ever carry trails.
		/// </summary>
		private const int TrailProjectiles = 3;

		/// <summary>
		/// Texture key of the boss's balls; a boss with a weapon firing it smashes balls.
		/// </summary>
		private const string BossBallKey = "BossBall";
		private const float BossSpeed = 80.0f;
		private const int BossBaseHitPoints = 8;
		private const double BossFireMinTime = 1.5;
		private const double BossFireMaxTime = 3.0;
		private const double BossDestructionTime = 3.0;
		private const int BossHitScore = 500;
		private const int BossDestroyedScore = 5000;
		private const int BossXP = 40;
		#endregion

		#region Nested types
		private enum EngineState
		{
			Idle,
			LevelStarting,
			Playing,
			LevelEnding,
			GameOver
		}

		private class LevelData
		{
			public string Name;
			public string BossName;
			public string Design;
			public List<string> Rows = new List<string>();
		}
		#endregion

		#region Fields
		/// <summary>
		/// Static, so all engines share one shop; every new engine and every continued game clears
		/// it.
		/// </summary>
		private static Dictionary<UpgradeType, IBUpgrade> m_ShopUpgrades = new Dictionary<UpgradeType, IBUpgrade>();

		private bool m_IsTrialMode;
		private Difficulty m_Difficulty;
		private AutoAssistLevel m_AssistLevel;

		private Dictionary<string, IBObjectInfo> m_Infos = new Dictionary<string, IBObjectInfo>();
		private Dictionary<string, List<CompositeObjectPartInfo>> m_CompositeInfos = new Dictionary<string, List<CompositeObjectPartInfo>>();
		private List<LevelData> m_Levels = new List<LevelData>();

		private Dictionary<GameObjectType, List<IBObject>> m_GameObjects = new Dictionary<GameObjectType, List<IBObject>>();
		private IBPlatform m_Platform;

		private EngineState m_State;
		private double m_StateTimer;

		private int m_Score;
		private int m_NextExtraLife;
		private int m_Lives;
		private int m_Level;
		private int m_XP;
		private int m_LevelXP;
		private int m_PerfectRoundXP;
		private int m_SkillXP;
		private bool m_LifeLostInLevel;
		private double m_TimeBonusLeft;
		private int m_TotalBricks;
		private double m_MutatorTime;
		private double m_MutatorTimeLeft;
		private double m_HazardTimer;
		private float m_MutatorDropChance = 0.15f;
		private IBBoss m_Boss;
		private double m_BossFireTimer;
		private bool m_BossDestroying;
		#endregion

		#region Initialisation
		/// <summary>
		/// Creates the engine for a new game.
		/// </summary>
		/// <param name="isTrialMode">Whether the game plays the demo only</param>
		/// <param name="difficulty">Difficulty of the game</param>
		/// <param name="assistLevel">How much balls slow near the platform</param>
		public IBEngine(bool isTrialMode, Difficulty difficulty, AutoAssistLevel assistLevel)
		{
			m_IsTrialMode = isTrialMode;
			m_Difficulty = difficulty;
			m_AssistLevel = assistLevel;

			// One list per object kind, so lookups by kind never miss.
			foreach (GameObjectType type in Enum.GetValues(typeof(GameObjectType)))
			{
				m_GameObjects.Add(type, new List<IBObject>());
			}

			m_Lives = StartLives;
			m_Level = 1;
			m_NextExtraLife = ExtraLifeInterval;

			ResetUpgrades();

			// Takes the controls; ClearEngine lets go only if no newer engine has taken them
			// since.
			EventManager.Engine = this;
		}

		/// <summary>
		/// Reads the levels.
		/// </summary>
		/// <param name="levelsXmlPath">Path of the levels file under the title folder</param>
		public void InitialiseEngine(string levelsXmlPath)
		{
			// A row must come after the level element it belongs to.
			XmlReader reader = XmlReader.Create(TitleContainer.OpenStream(levelsXmlPath), new XmlReaderSettings { CloseInput = true });
			LevelData level = null;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "level")
					{
						level = new LevelData();
						level.Name = reader.GetAttribute("name");
						level.BossName = reader.GetAttribute("boss");
						level.Design = reader.GetAttribute("design");
						// The file needs at least TotalLevels levels in play order, as levels are
						// looked up by number.
						m_Levels.Add(level);
					}
					else if (reader.Name == "row")
					{
						level.Rows.Add(reader.ReadString().Trim());
					}
				}
			}
			reader.Close();

			// SetObjectInfo must have set "Platform" before this, or the lookup throws.
			m_Platform = new IBPlatform(m_Infos["Platform"]);
			m_Platform.Position = new Vector2(IBGlobal.PlayArea.Center.X, IBGlobal.PlayArea.Bottom - PlatformBottomGap);
			// The one platform lives for the whole game; StartLevel never clears its list.
			m_Platform.Enabled = false;
			m_GameObjects[GameObjectType.Platform].Add(m_Platform);
		}

		/// <summary>
		/// Sets the info of a texture key whose objects collide through circles.
		/// </summary>
		public void SetObjectInfo(string key, List<BitArray> pixels, List<CollisionCircle> circles, int cellWidth, int cellHeight,
		                          Rectangle bounds, Vector2 origin, int frames, int fps, bool loopAnim)
		{
			m_Infos[key] = new IBObjectInfo(key, pixels, circles, cellWidth, cellHeight, bounds, origin, frames, fps, loopAnim);
		}

		/// <summary>
		/// Sets the info of a texture key whose objects collide through their pixels.
		/// </summary>
		public void SetObjectInfo(string key, List<BitArray> pixels, int cellWidth, int cellHeight,
		                          Rectangle bounds, Vector2 origin, int frames, int fps, bool loopAnim)
		{
			// With no circles, objects collide by pixels and a ball's radius falls back to half
			// its cell width.
			SetObjectInfo(key, pixels, new List<CollisionCircle>(), cellWidth, cellHeight, bounds, origin, frames, fps, loopAnim);
		}

		/// <summary>
		/// Sets the parts of a composite (boss) design.
		/// </summary>
		/// <param name="key">Key of the design</param>
		/// <param name="parts">Its parts</param>
		public void SetCompositeObjectInfo(string key, List<CompositeObjectPartInfo> parts)
		{
			m_CompositeInfos[key] = parts;
		}

		/// <summary>
		/// Starts a continued game at a level with the XP saved for it; the upgrades start from nothing.
		/// </summary>
		/// <param name="level">Level to start at</param>
		/// <param name="xp">XP to start with</param>
		public void SetStartLevel(int level, int xp)
		{
			m_Level = level;
			m_XP = xp;
			// Bought upgrades are not restored; only the XP carries over.
			ResetUpgrades();
		}

		/// <summary>
		/// Removes all objects and lets go of the controls.
		/// </summary>
		public void ClearEngine()
		{
			foreach (List<IBObject> list in m_GameObjects.Values)
			{
				list.Clear();
			}
			m_State = EngineState.Idle;
			if (EventManager.Engine == this)
			{
				EventManager.Engine = null;
			}
		}

		/// <summary>
		/// Fills the shop with its upgrades, none of them bought.
		/// </summary>
		private void ResetUpgrades()
		{
			// The shop is static, so this also wipes what any earlier engine bought.
			m_ShopUpgrades.Clear();
			m_ShopUpgrades.Add(UpgradeType.XPBonus, new IBUpgrade(this, "XP Bonus", "Gain more XP from every level.",
			                                                     "+10% XP per level", 100, 0.1f));
			m_ShopUpgrades.Add(UpgradeType.MutatorTime, new IBUpgrade(this, "Mutator Time", "Positive mutators last longer.",
			                                                         "+25% mutator time per level", 80, 0.25f));
			m_ShopUpgrades.Add(UpgradeType.PlatformShields, new IBUpgrade(this, "Platform Shields", "Every new platform comes with shields\nagainst projectiles.",
			                                                             "+1 shield per level", 120, 1.0f));
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the upgrades sold in the shop.
		/// </summary>
		public static Dictionary<UpgradeType, IBUpgrade> ShopUpgrades
		{
			get { return m_ShopUpgrades; }
		}

		/// <summary>
		/// Gets the objects in play, by kind.
		/// </summary>
		public Dictionary<GameObjectType, List<IBObject>> GameObjects
		{
			get { return m_GameObjects; }
		}

		/// <summary>
		/// Gets the balls.
		/// </summary>
		public List<IBObject> Balls
		{
			get { return m_GameObjects[GameObjectType.Ball]; }
		}

		/// <summary>
		/// Gets the projectiles; only the first three leave trails.
		/// </summary>
		public List<IBObject> Projectiles
		{
			get { return m_GameObjects[GameObjectType.Projectile]; }
		}

		/// <summary>
		/// Gets the platform.
		/// </summary>
		public IBPlatform Platform
		{
			get { return m_Platform; }
		}

		/// <summary>
		/// Gets the score.
		/// </summary>
		public int Score
		{
			get { return m_Score; }
		}

		/// <summary>
		/// Gets the lives left.
		/// </summary>
		public int Lives
		{
			get { return m_Lives; }
		}

		/// <summary>
		/// Gets the level, from 1; after the last level it is TotalLevels + 1.
		/// </summary>
		public int Level
		{
			get { return m_Level; }
		}

		/// <summary>
		/// Gets the XP to spend in the shop.
		/// </summary>
		public int XP
		{
			get { return m_XP; }
			internal set { m_XP = value; }
		}

		/// <summary>
		/// Gets the XP of the bricks of the level and its time bonus.
		/// </summary>
		public int LevelXP
		{
			get { return m_LevelXP; }
		}

		/// <summary>
		/// Gets the bonus for a level without a life lost.
		/// </summary>
		public int PerfectRoundXP
		{
			get { return m_PerfectRoundXP; }
		}

		/// <summary>
		/// Gets the bonus for balls going from the platform straight to a brick.
		/// </summary>
		public int SkillXP
		{
			get { return m_SkillXP; }
		}

		/// <summary>
		/// Gets how much of the level's time bonus is left, 0 to 1.
		/// </summary>
		public float XPUnit
		{
			get { return (float)(m_TimeBonusLeft / TimeBonusTime); }
		}

		/// <summary>
		/// Gets the name of the level.
		/// </summary>
		public string LevelName
		{
			get { return CurrentLevel.Name; }
		}

		/// <summary>
		/// Gets whether the level is a boss level.
		/// </summary>
		public bool IsBossLevel
		{
			// Levels 5, 10 and so on to 35; after the last level, 36 is not a boss level.
			get { return (m_Level % BaseBossLevel) == 0; }
		}

		/// <summary>
		/// Gets the name of the boss of the level.
		/// </summary>
		public string BossName
		{
			get { return CurrentLevel.BossName; }
		}

		/// <summary>
		/// Gets where the background stands for the level: 1 for the first level, towards 0 for the last.
		/// </summary>
		public float LevelUnitValue
		{
			// E.g. level 1 gives 1, level 35 about 0.03 and level 36 gives 0.
			get { return MathHelper.Clamp(1.0f - (float)(m_Level - 1) / TotalLevels, 0.0f, 1.0f); }
		}

		/// <summary>
		/// Gets the part of the level's bricks still standing, 1 to 0.
		/// </summary>
		public float LevelProgressUnit
		{
			// Boss levels have no bricks and give 0.
			get { return (m_TotalBricks == 0) ? 0.0f : (float)BricksLeft / m_TotalBricks; }
		}

		/// <summary>
		/// Gets the bricks still standing.
		/// </summary>
		public int BricksLeft
		{
			get { return CountActive(m_GameObjects[GameObjectType.Brick]); }
		}

		/// <summary>
		/// Gets whether a mutator is running on the platform.
		/// </summary>
		public bool MutatorActive
		{
			get { return m_Platform.CurrentMutator != Mutator.None; }
		}

		/// <summary>
		/// Gets how much of the running mutator's time has passed, 0 to 1.
		/// </summary>
		public double ActiveMutatorUnitTime
		{
			// E.g. 7.5 of 10 seconds left gives 0.25.
			get { return MutatorActive ? 1.0 - m_MutatorTimeLeft / m_MutatorTime : 0.0; }
		}

		/// <summary>
		/// Gets the level being played; after the last level, the last one.
		/// </summary>
		private LevelData CurrentLevel
		{
			// Levels count from 1; the clamp lets level 36 read the last level's data.
			get { return m_Levels[Math.Min(m_Level, TotalLevels) - 1]; }
		}

		/// <summary>
		/// Gets the points between extra lives, more on harder difficulties.
		/// </summary>
		private int ExtraLifeInterval
		{
			// E.g. an underlying value of 0 gives 10000 and 2 gives 30000.
			get { return 10000 * ((int)m_Difficulty + 1); }
		}

		/// <summary>
		/// Gets the speed of the balls, faster on harder difficulties.
		/// </summary>
		private float BallSpeed
		{
			// 400 pixels a second, 80 more for each difficulty step.
			get { return 400.0f + 80.0f * (int)m_Difficulty; }
		}
		#endregion

		#region Level flow
		/// <summary>
		/// Starts the level: builds it and runs the start sequence, after which play begins.
		/// </summary>
		public void StartLevel()
		{
			// The platform persists across levels and is reset by PlacePlatform instead.
			foreach (KeyValuePair<GameObjectType, List<IBObject>> pair in m_GameObjects)
			{
				if (pair.Key != GameObjectType.Platform)
				{
					pair.Value.Clear();
				}
			}

			m_Boss = null;
			m_BossDestroying = false;
			m_LevelXP = 0;
			m_PerfectRoundXP = 0;
			m_SkillXP = 0;
			m_LifeLostInLevel = false;
			m_TimeBonusLeft = TimeBonusTime;
			m_HazardTimer = HazardInterval;

			// Boss levels have no bricks, so m_TotalBricks is 0 and the level ends through the
			// boss.
			if (IsBossLevel == false)
			{
				BuildBricks();
			}
			m_TotalBricks = m_GameObjects[GameObjectType.Brick].Count;

			// The platform stays out of play through the start sequence; Update brings it in when
			// the timer runs out.
			m_Platform.Active = false;
			m_Platform.Enabled = false;
			m_State = EngineState.LevelStarting;
			m_StateTimer = LevelStartTime;

			PlaySound(SoundEffectType.PlatformDoor_Down);
			EventManager.OnLevelSequenceStarted();

			if (IsBossLevel)
			{
				// Its weapons first aim where the platform stands.
				CreateBoss();
				EventManager.OnBossLevelStart();
			}
		}

		/// <summary>
		/// Brings in a new platform holding a ball.
		/// </summary>
		public void ResetPlatform()
		{
			PlacePlatform();
			EventManager.OnPlatformReset(new EventManager.IBEventArgs(m_Platform));
		}

		/// <summary>
		/// Builds the bricks of the level from its rows.
		/// </summary>
		private void BuildBricks()
		{
			List<string> rows = CurrentLevel.Rows;
			IBObjectInfo normalInfo = m_Infos["BrickNormal"];
			// Thirteen normal-brick cells are centred in the play area, e.g. a 640-pixel area with
			// 40-pixel cells starts 60 pixels in; longer rows run past that width.
			int left = IBGlobal.PlayArea.Left + (IBGlobal.PlayArea.Width - normalInfo.CellWidth * 13) / 2;
			for (int row = 0; row < rows.Count; row++)
			{
				for (int column = 0; column < rows[row].Length; column++)
				{
					BrickType brickType;
					switch (rows[row][column])
					{
						case '1': brickType = BrickType.Normal; break;
						case '2': brickType = BrickType.Strong; break;
						case 'E': brickType = BrickType.Eternal; break;
						case 'K': brickType = BrickType.Key; break;
						case 'D': brickType = BrickType.DeathBlossom; break;
						// Any other character leaves an empty cell, but the column still advances.
						default: continue;
					}
					// Every kind needs a "Brick" plus kind key, yet all sit on the normal brick's
					// grid.
					IBBrick brick = new IBBrick(m_Infos["Brick" + brickType], brickType);
					brick.Position = new Vector2(left + column * normalInfo.CellWidth, BrickTop + row * normalInfo.CellHeight);
					brick.Active = true;
					m_GameObjects[GameObjectType.Brick].Add(brick);
				}
			}
		}

		/// <summary>
		/// Places the platform at the bottom of the play area, holding a new ball.
		/// </summary>
		private void PlacePlatform()
		{
			// Resets a bulked-up look left from the last platform.
			m_Platform.SetInfo(m_Infos["Platform"]);
			m_Platform.Position = new Vector2(IBGlobal.PlayArea.Center.X, IBGlobal.PlayArea.Bottom - PlatformBottomGap);
			m_Platform.LastPosition = m_Platform.Position;
			m_Platform.Active = true;
			m_Platform.Enabled = true;
			m_Platform.Frozen = false;
			m_Platform.CurrentMutator = Mutator.None;
			// Each new platform gets one shield per bought level of the upgrade.
			m_Platform.Shields = m_ShopUpgrades[UpgradeType.PlatformShields].BoughtLevel;

			// Any balls left are dropped; a new platform always starts with a single held ball.
			Balls.Clear();
			HoldNewBall();
		}

		/// <summary>
		/// Puts a new ball on the platform.
		/// </summary>
		private void HoldNewBall()
		{
			IBBall ball = new IBBall(m_Infos["Ball"]);
			ball.Held = true;
			ball.Active = true;
			Balls.Add(ball);
			HoldBall(ball);
		}

		/// <summary>
		/// Keeps a held ball on top of the platform.
		/// </summary>
		private void HoldBall(IBBall ball)
		{
			ball.LastPosition = ball.Position;
			// The ball rests on the platform, half the cell height plus the radius above its
			// centre, e.g. 8 + 8 = 16 pixels.
			ball.Position = m_Platform.Position - new Vector2(0.0f, m_Platform.Info.CellHeight / 2.0f + ball.Radius);
		}

		/// <summary>
		/// Starts the level end sequence and works out the level's XP.
		/// </summary>
		private void BeginLevelEnd()
		{
			m_State = EngineState.LevelEnding;
			m_StateTimer = LevelEndTime;

			// Ends the mutator before the objects go, so the platform look and ball states are put
			// back; it reports the mutator as lost.
			EndMutator(false);
			// Objects are only taken out of play here; the lists are cleared when the next level
			// starts. Bricks stay.
			foreach (KeyValuePair<GameObjectType, List<IBObject>> pair in m_GameObjects)
			{
				if ((pair.Key != GameObjectType.Platform) && (pair.Key != GameObjectType.Brick))
				{
					foreach (IBObject obj in pair.Value)
					{
						Remove(obj);
					}
				}
			}

			// E.g. half the bonus time left gives 15 XP.
			m_LevelXP += (int)Math.Round(TimeBonusXP * XPUnit);
			m_PerfectRoundXP = m_LifeLostInLevel ? 0 : PerfectXP;

			PlaySound(SoundEffectType.PlatformDoor_Up);
			EventManager.OnLevelEndSequence();
		}

		/// <summary>
		/// Ends the level: adds its XP and moves on to the next level, or ends the demo.
		/// </summary>
		private void FinishLevel()
		{
			m_State = EngineState.Idle;
			m_Platform.Active = false;
			m_Platform.Enabled = false;
			// All three bonuses get the XP Bonus modifier, rounded to the nearest whole number,
			// e.g. 1.2 turns 50 into 60.
			m_XP += Convert.ToInt32((m_LevelXP + m_PerfectRoundXP + m_SkillXP) * m_ShopUpgrades[UpgradeType.XPBonus].Modifier);

			// The demo ends after the first boss level without moving the level on.
			if (m_IsTrialMode && (m_Level >= DemoLevels))
			{
				EventManager.OnDemoFinished();
				return;
			}

			// After the last level this becomes TotalLevels + 1.
			m_Level++;
			EventManager.OnLevelFinished();
		}

		/// <summary>
		/// Takes a life and removes the platform and everything but the bricks, hazards and boss.
		/// </summary>
		private void LoseLife()
		{
			m_Lives--;
			m_LifeLostInLevel = true;

			// Resets the mutator before the objects go, so its effects are undone.
			EndMutator(true);
			foreach (KeyValuePair<GameObjectType, List<IBObject>> pair in m_GameObjects)
			{
				// The platform goes too, so Update does nothing until ResetPlatform brings it
				// back.
				if ((pair.Key != GameObjectType.Brick) && (pair.Key != GameObjectType.Hazard) && (pair.Key != GameObjectType.Boss))
				{
					foreach (IBObject obj in pair.Value)
					{
						Remove(obj);
					}
				}
			}

			// Game over only at exactly zero lives; Update stops once the state leaves Playing.
			if (m_Lives == 0)
			{
				m_State = EngineState.GameOver;
			}
			EventManager.OnLifeStatusChange(new EventManager.LifeStatusChangeEventArgs(true, m_Platform.Position));
		}
		#endregion

		#region Controls
		/// <summary>
		/// Moves the platform at a rate: pixels per frame (at 60 frames per second), negative to the left.
		/// </summary>
		internal void MovePlatform(float rate)
		{
			m_Platform.MoveRate = rate;
		}

		/// <summary>
		/// Releases the held balls: the higher the power, the lower (flatter) the angle; negative goes left.
		/// </summary>
		internal void ReleaseBalls(float power)
		{
			// Only the size of the power counts, capped at 1, e.g. 0.5 gives 42.5 degrees from
			// straight up. A power of 0 sends balls straight up.
			float angle = MathHelper.ToRadians(MinReleaseAngle + (MaxReleaseAngle - MinReleaseAngle) * Math.Min(Math.Abs(power), 1.0f));
			foreach (IBBall ball in Balls)
			{
				if (ball.Active && ball.Held)
				{
					ball.Held = false;
					ball.FromPlatform = true;
					// Sine and cosine keep the direction at unit length.
					ball.Direction = new Vector2(Math.Sign(power) * (float)Math.Sin(angle), -(float)Math.Cos(angle));
				}
			}
		}
		#endregion

		#region Update
		/// <summary>
		/// Runs the game for a frame.
		/// </summary>
		/// <param name="elapsed">Seconds since the last frame</param>
		public void Update(double elapsed)
		{
			// During the start and end sequences only the timer runs.
			if ((m_State == EngineState.LevelStarting) || (m_State == EngineState.LevelEnding))
			{
				m_StateTimer -= elapsed;
				if (m_StateTimer <= 0.0)
				{
					if (m_State == EngineState.LevelStarting)
					{
						m_State = EngineState.Playing;
						PlacePlatform();
						PlaySound(SoundEffectType.PlatformEjected);
						EventManager.OnLevelStarted();
						EventManager.OnPlatformReset(new EventManager.IBEventArgs(m_Platform));
					}
					else
					{
						FinishLevel();
					}
				}
				// Nothing else moves in the frame a sequence ends.
				return;
			}

			// Covers a lost life or game over, where the platform is out of play.
			if ((m_State != EngineState.Playing) || (m_Platform.Active == false))
			{
				return;
			}

			UpdateTimeBonus(elapsed);

			m_Platform.Update(elapsed);
			if (m_Boss != null)
			{
				UpdateBoss(elapsed);
				// While the boss explodes, balls, mutators, hazards and projectiles stand still;
				// UpdateBoss ends the level.
				if (m_BossDestroying)
				{
					return;
				}
			}

			// Indexed, not foreach, because a boss smashing a ball adds a new one to the list
			// during the loop.
			for (int i = 0; i < Balls.Count; i++)
			{
				IBBall ball = Balls[i] as IBBall;
				if (ball.Active)
				{
					if (ball.Held)
					{
						HoldBall(ball);
					}
					else
					{
						MoveBall(ball, elapsed);
					}
				}
			}

			UpdateMutators(elapsed);
			UpdateHazards(elapsed);
			UpdateProjectiles(elapsed);

			// A projectile may have taken the platform out this frame.
			if (m_Platform.Active == false)
			{
				return;
			}
			// Eternal bricks count as standing, so a brick level needs its key bricks smashed to
			// end.
			if ((IsBossLevel == false) && (BricksLeft == 0))
			{
				BeginLevelEnd();
			}
			else if ((m_BossDestroying == false) && (CountActive(Balls) == 0))
			{
				LoseLife();
			}

			foreach (KeyValuePair<GameObjectType, List<IBObject>> pair in m_GameObjects)
			{
				// Balls and projectiles keep their entries: projectile slots are reused and their
				// index decides trails; balls are cleared by PlacePlatform.
				if ((pair.Key != GameObjectType.Ball) && (pair.Key != GameObjectType.Projectile) && (pair.Key != GameObjectType.Platform))
				{
					// Backwards, so removing an entry doesn't skip the next.
					for (int i = pair.Value.Count - 1; i >= 0; i--)
					{
						if (pair.Value[i].Active == false)
						{
							pair.Value.RemoveAt(i);
						}
					}
				}
			}
		}

		/// <summary>
		/// Counts down the level's time bonus.
		/// </summary>
		private void UpdateTimeBonus(double elapsed)
		{
			if (m_TimeBonusLeft > 0.0)
			{
				m_TimeBonusLeft = Math.Max(0.0, m_TimeBonusLeft - elapsed);
				// Math.Max lands it on exactly zero, so this fires once.
				if (m_TimeBonusLeft == 0.0)
				{
					EventManager.OnXPGained();
				}
			}
		}

		/// <summary>
		/// Returns how much a ball slows as it comes down near the platform.
		/// </summary>
		private float AssistFactor(IBBall ball)
		{
			// Only balls coming down within 220 pixels of the bottom slow; other assist levels
			// don't slow them.
			if ((ball.Direction.Y > 0.0f) && (ball.Position.Y > IBGlobal.PlayArea.Bottom - AssistZone))
			{
				if (m_AssistLevel == AutoAssistLevel.Low)
				{
					return 0.75f;
				}
				if (m_AssistLevel == AutoAssistLevel.High)
				{
					return 0.5f;
				}
			}
			return 1.0f;
		}

		/// <summary>
		/// Moves the ball in small steps, colliding it at each one.
		/// </summary>
		private void MoveBall(IBBall ball, double elapsed)
		{
			// Set once per frame, not per step.
			ball.LastPosition = ball.Position;

			float distance = BallSpeed * AssistFactor(ball) * (float)elapsed;
			// E.g. 400 pixels a second over 1/60 second is 6.7 pixels, taken as 2 steps of 3.3;
			// there is always at least one step.
			int steps = Math.Max(1, (int)Math.Ceiling(distance / MaxStep));
			// Stops early once the ball is lost, the level has ended or the game is over.
			for (int i = 0; (i < steps) && ball.Active && (m_State == EngineState.Playing); i++)
			{
				// Bounces put the ball back here, outside what it hit.
				Vector2 previous = ball.Position;
				ball.Position += ball.Direction * (distance / steps);

				CollideBallWithWalls(ball);
				// The wall check may have lost the ball past the bottom.
				if (ball.Active)
				{
					CollideBallWithPlatform(ball);
					CollideBallWithBricks(ball, previous);
					CollideBallWithHazards(ball, previous);
					CollideBallWithBoss(ball, previous);
				}
			}
		}

		/// <summary>
		/// Bounces the ball off the walls, or loses it past the bottom.
		/// </summary>
		private void CollideBallWithWalls(IBBall ball)
		{
			Rectangle area = IBGlobal.PlayArea;
			float radius = ball.Radius;
			Vector2 position = ball.Position;
			Vector2 direction = ball.Direction;
			int wall = -1;

			// One wall per step, and only when moving into it, so a ball still overlapping a wall
			// isn't turned back again. Wall numbers are 0 left, 1 top, 2 right, 3 bottom.
			if ((position.X - radius < area.Left) && (direction.X < 0.0f))
			{
				position.X = area.Left + radius;
				direction.X = -direction.X;
				wall = 0;
			}
			else if ((position.X + radius > area.Right) && (direction.X > 0.0f))
			{
				position.X = area.Right - radius;
				direction.X = -direction.X;
				wall = 2;
			}
			else if ((position.Y - radius < area.Top) && (direction.Y < 0.0f))
			{
				position.Y = area.Top + radius;
				direction.Y = -direction.Y;
				wall = 1;
			}
			else if ((ball.State == BallState.SecondChance) && (position.Y + radius > area.Bottom) && (direction.Y > 0.0f))
			{
				position.Y = area.Bottom - radius;
				direction.Y = -direction.Y;
				SetBallState(ball, BallState.Normal);
				wall = 3;
			}
			else if (position.Y - radius > area.Bottom)
			{
				Remove(ball);
				return;
			}

			ball.Position = position;
			ball.Direction = direction;
			if (wall >= 0)
			{
				// Any wall ends a skill shot.
				ball.FromPlatform = false;
				EventManager.OnBallCollided(new EventManager.BallCollisionEventArgs(ball, null, wall));
			}
		}

		/// <summary>
		/// Bounces the ball off the platform, at an angle set by where it lands.
		/// </summary>
		private void CollideBallWithPlatform(IBBall ball)
		{
			// Only descending balls whose centre is no lower than the platform's centre bounce, so
			// one that slipped past falls on.
			if ((ball.Direction.Y <= 0.0f) || (ball.Position.Y > m_Platform.Position.Y) ||
			    (m_Platform.HitsCircle(ball.Position, ball.Radius) == false))
			{
				return;
			}

			// -1 at the left half-width edge to 1 at the right, e.g. 20 pixels right of centre on
			// an 80-pixel platform gives 0.5 and 30 degrees.
			float offset = MathHelper.Clamp((ball.Position.X - m_Platform.Position.X) / (m_Platform.Info.CellWidth / 2.0f), -1.0f, 1.0f);
			float angle = MathHelper.ToRadians(MaxBounceAngle * offset);
			ball.Direction = new Vector2((float)Math.Sin(angle), -(float)Math.Cos(angle));
			// Lifts the ball clear above the platform so the next step doesn't catch it again.
			ball.Position = new Vector2(ball.Position.X, m_Platform.Position.Y - m_Platform.Info.Origin.Y - ball.Radius);
			ball.FromPlatform = true;

			EventManager.OnBallCollided(new EventManager.BallCollisionEventArgs(ball, m_Platform, -1));

			// Each bounce on a second-chance platform grants the ball its one bottom bounce.
			if ((m_Platform.CurrentMutator == Mutator.SecondChance) && (ball.State != BallState.SecondChance))
			{
				SetBallState(ball, BallState.SecondChance);
				EventManager.OnSecondChance(new EventManager.IBEventArgs(ball));
			}
		}

		/// <summary>
		/// Bounces the ball off the first hazard it hits and destroys the hazard.
		/// </summary>
		private void CollideBallWithHazards(IBBall ball, Vector2 previous)
		{
			foreach (IBObject hazard in m_GameObjects[GameObjectType.Hazard])
			{
				if (hazard.Active && hazard.HitsCircle(ball.Position, ball.Radius))
				{
					// One hazard per step; only flags change, so the foreach stays valid.
					Bounce(ball, hazard.Bounds, previous);
					Remove(hazard);
					m_LevelXP += HazardXP;
					AddScore(HazardScore);
					EventManager.OnHazardDestroyed(new EventManager.IBEventArgs(hazard));
					EventManager.OnXPGained();
					return;
				}
			}
		}

		/// <summary>
		/// Bounces the ball off the first brick it hits and hits the brick.
		/// </summary>
		private void CollideBallWithBricks(IBBall ball, Vector2 previous)
		{
			List<IBObject> bricks = m_GameObjects[GameObjectType.Brick];
			// Only the first touching brick in list order is hit per step.
			for (int i = 0; i < bricks.Count; i++)
			{
				IBBrick brick = bricks[i] as IBBrick;
				if (brick.Active && brick.HitsCircle(ball.Position, ball.Radius))
				{
					// An explosive ball goes through breakable bricks without bouncing; eternal
					// bricks still turn it.
					bool smashThrough = (ball.State == BallState.Explode) && (brick.BrickType != BrickType.Eternal);
					if (smashThrough == false)
					{
						Bounce(ball, brick.Bounds, previous);
					}

					// Skill XP once per launch, for the first brick only.
					if (ball.FromPlatform)
					{
						m_SkillXP += SkillShotXP;
						ball.FromPlatform = false;
					}

					HitBrick(brick, ball.State == BallState.Explode, false);
					// The ion ball discharges on every brick it hits, eternal ones too.
					if (m_Platform.CurrentMutator == Mutator.IonBall)
					{
						DischargeIonBall(brick);
					}
					return;
				}
			}
		}

		/// <summary>
		/// Bounces the ball off a rectangle, back to its previous position.
		/// </summary>
		private void Bounce(IBBall ball, Rectangle bounds, Vector2 previous)
		{
			Vector2 centre = ball.Position;
			float radius = ball.Radius;
			Vector2 direction = ball.Direction;
			// The overlap of the ball's box with the rectangle on each axis; the smaller one names
			// the side hit, e.g. 3 across and 10 down is a side hit.
			float overlapX = Math.Min(centre.X + radius, bounds.Right) - Math.Max(centre.X - radius, bounds.Left);
			float overlapY = Math.Min(centre.Y + radius, bounds.Bottom) - Math.Max(centre.Y - radius, bounds.Top);

			if (overlapX < overlapY)
			{
				// Turns only if heading towards the rectangle's centre, so a ball already leaving
				// isn't sent back in.
				if ((direction.X > 0.0f) == (centre.X < bounds.Center.X))
				{
					direction.X = -direction.X;
				}
			}
			else if ((direction.Y > 0.0f) == (centre.Y < bounds.Center.Y))
			{
				direction.Y = -direction.Y;
			}

			ball.Direction = direction;
			// Back to the last step's position, outside the rectangle.
			ball.Position = previous;
		}
		#endregion

		#region Bricks
		/// <summary>
		/// Hits a brick: eternal bricks stand, the rest lose a hit point or are smashed.
		/// </summary>
		private void HitBrick(IBBrick brick, bool smash, bool noSound)
		{
			if (brick.BrickType == BrickType.Eternal)
			{
				EventManager.OnBrickHit(new EventManager.BrickHitEventArgs(false, noSound));
				return;
			}

			// A smash takes all hit points at once.
			brick.HitPoints = smash ? 0 : brick.HitPoints - 1;
			if (brick.HitPoints > 0)
			{
				AddScore(BrickHitScore);
				EventManager.OnBrickHit(new EventManager.BrickHitEventArgs(false, noSound));
				return;
			}

			SmashBrick(brick, noSound);
		}

		/// <summary>
		/// Smashes a brick; the last key brick smashes the eternal bricks too.
		/// </summary>
		private void SmashBrick(IBBrick brick, bool noSound)
		{
			// Out of play first, so KeyBricksLeft no longer counts this brick.
			brick.Active = false;
			brick.Enabled = false;
			m_LevelXP += BrickXP;

			AddScore(BrickSmashScore);
			EventManager.OnBrickHit(new EventManager.BrickHitEventArgs(true, noSound));
			EventManager.OnXPGained();

			Vector2 centre = new Vector2(brick.Bounds.Center.X, brick.Bounds.Center.Y);
			if (brick.BrickType == BrickType.DeathBlossom)
			{
				for (int i = 0; i < BlossomPieces; i++)
				{
					// 8 pieces at 45-degree steps.
					float angle = MathHelper.TwoPi * i / BlossomPieces;
					// Without a trail a new projectile is made when no slot is free, so this is
					// never null.
					IBProjectile piece = NewProjectile("BlossomPiece", false);
					piece.ProjectileType = ProjectileType.BlossomPiece;
					piece.Position = centre;
					piece.Velocity = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * BlossomPieceSpeed;
				}
			}
			if (RandomHelper.GetRandomFloat(0.0f, 1.0f) < m_MutatorDropChance)
			{
				// Picks one of the values 1 to count - 1; the Min guards the top end of the random
				// range.
				int count = Enum.GetValues(typeof(Mutator)).Length;
				DropMutator((Mutator)Math.Min(count - 1, 1 + (int)RandomHelper.GetRandomFloat(0.0f, count - 1)), centre);
			}

			// Smashing the last key brick smashes every eternal brick silently, each scoring,
			// giving XP and perhaps dropping a mutator.
			if ((brick.BrickType == BrickType.Key) && (KeyBricksLeft() == false))
			{
				foreach (IBBrick eternal in m_GameObjects[GameObjectType.Brick])
				{
					if (eternal.Active && (eternal.BrickType == BrickType.Eternal))
					{
						SmashBrick(eternal, true);
					}
				}
			}
		}

		/// <summary>
		/// Returns whether any key brick still stands.
		/// </summary>
		private bool KeyBricksLeft()
		{
			foreach (IBObject obj in m_GameObjects[GameObjectType.Brick])
			{
				if (obj.Active && ((obj as IBBrick).BrickType == BrickType.Key))
				{
					return true;
				}
			}
			return false;
		}
		#endregion

		#region Score
		/// <summary>
		/// Adds points to the score, with an extra life every time it passes the next interval.
		/// </summary>
		private void AddScore(int points)
		{
			m_Score += points;
			EventManager.OnScoreAdded(new EventManager.ScoreAddedEventArgs());

			// A loop, so a score passing several intervals at once gives a life for each.
			while (m_Score >= m_NextExtraLife)
			{
				m_Lives++;
				m_NextExtraLife += ExtraLifeInterval;
				PlaySound(SoundEffectType.ExtraLife);
				EventManager.OnLifeStatusChange(new EventManager.LifeStatusChangeEventArgs(false, m_Platform.Position));
			}
		}
		#endregion

		#region Mutators
		/// <summary>
		/// Drops a mutator from a point.
		/// </summary>
		internal void DropMutator(Mutator mutatorType, Vector2 position)
		{
			// Needs a "Mutator" plus name key.
			IBMutator mutator = new IBMutator(m_Infos["Mutator" + mutatorType], mutatorType);
			mutator.Position = position;
			mutator.Velocity = new Vector2(0.0f, MutatorFallSpeed);
			mutator.Active = true;
			m_GameObjects[GameObjectType.Mutator].Add(mutator);
		}

		/// <summary>
		/// Counts down the running mutator and moves the falling ones.
		/// </summary>
		private void UpdateMutators(double elapsed)
		{
			if (MutatorActive)
			{
				m_MutatorTimeLeft -= elapsed;
				if (m_MutatorTimeLeft <= 0.0)
				{
					EndMutator(false);
				}
			}

			foreach (IBMutator mutator in m_GameObjects[GameObjectType.Mutator])
			{
				if (mutator.Active)
				{
					mutator.Update(elapsed);
					// Caught before it can fall out.
					if (mutator.Collides(m_Platform))
					{
						CatchMutator(mutator);
					}
					else if (mutator.Bounds.Top > IBGlobal.PlayArea.Bottom)
					{
						Remove(mutator);
					}
				}
			}
		}

		/// <summary>
		/// Starts a mutator the platform caught, ending the one running.
		/// </summary>
		private void CatchMutator(IBMutator mutator)
		{
			// The old mutator ends first so its effects are undone before the new one starts.
			Remove(mutator);
			EndMutator(true);
			EventManager.OnMutatorCaught(new EventManager.IBEventArgs(mutator));

			m_Platform.CurrentMutator = mutator.MutatorType;
			// Freeze always lasts 4 seconds; others 10 times the upgrade modifier, e.g. 1.25 gives
			// 12.5.
			m_MutatorTime = (mutator.MutatorType == Mutator.Freeze) ? NegativeMutatorTime
			                : PositiveMutatorTime * m_ShopUpgrades[UpgradeType.MutatorTime].Modifier;
			m_MutatorTimeLeft = m_MutatorTime;

			switch (mutator.MutatorType)
			{
				case Mutator.BulkUp:
					SetPlatformInfo("PlatformBulkUp");
					break;
				case Mutator.ExplosiveBall:
					foreach (IBBall ball in Balls)
					{
						// Every ball, held ones included.
						SetBallState(ball, BallState.Explode);
					}
					break;
				case Mutator.Freeze:
					m_Platform.Frozen = true;
					break;
			}
		}

		/// <summary>
		/// Ends the running mutator: it ran out (MutatorLost) or is set back (MutatorReset).
		/// </summary>
		private void EndMutator(bool reset)
		{
			if (MutatorActive == false)
			{
				return;
			}

			if (reset)
			{
				EventManager.OnMutatorReset(new EventManager.IBEventArgs(m_Platform));
			}
			else
			{
				EventManager.OnMutatorLost(new EventManager.IBEventArgs(m_Platform));
			}

			switch (m_Platform.CurrentMutator)
			{
				case Mutator.BulkUp:
					SetPlatformInfo("Platform");
					break;
				case Mutator.ExplosiveBall:
					foreach (IBBall ball in Balls)
					{
						// Only explosive balls go back, so a second-chance ball keeps its bounce.
						if (ball.State == BallState.Explode)
						{
							SetBallState(ball, BallState.Normal);
						}
					}
					break;
				case Mutator.Freeze:
					m_Platform.Frozen = false;
					break;
			}
			// Cleared last, so MutatorActive still holds while the events run.
			m_Platform.CurrentMutator = Mutator.None;
		}

		/// <summary>
		/// Sets the platform's info from a texture key.
		/// </summary>
		private void SetPlatformInfo(string key)
		{
			m_Platform.SetInfo(m_Infos[key]);
			m_Platform.Update(0.0);
			EventManager.OnPlatformStateChanged(new EventManager.IBEventArgs(m_Platform));
		}

		/// <summary>
		/// Sets the ball's state and the info that goes with it.
		/// </summary>
		private void SetBallState(IBBall ball, BallState state)
		{
			ball.State = state;
			// E.g. "Ball" for normal, "Ball" plus the state name otherwise.
			ball.SetInfo(m_Infos[(state == BallState.Normal) ? "Ball" : "Ball" + state]);
		}

		/// <summary>
		/// Discharges the ion ball into the bricks around the one struck.
		/// </summary>
		private void DischargeIonBall(IBBrick struck)
		{
			EventManager.OnIonBall(new EventManager.IBEventArgs(struck));

			Rectangle area = struck.Bounds;
			// Three times the brick's size around it, e.g. 40 by 20 becomes 120 by 60, reaching
			// the eight neighbours whose centres fall inside.
			area.Inflate(area.Width, area.Height);
			foreach (IBBrick brick in m_GameObjects[GameObjectType.Brick])
			{
				if (brick.Active && (brick != struck) && (brick.BrickType != BrickType.Eternal) && area.Contains(brick.Bounds.Center))
				{
					SmashBrick(brick, true);
				}
			}
		}
		#endregion

		#region Hazards
		/// <summary>
		/// Brings in new hazards now and then and moves them.
		/// </summary>
		private void UpdateHazards(double elapsed)
		{
			List<IBObject> hazards = m_GameObjects[GameObjectType.Hazard];
			Rectangle area = IBGlobal.PlayArea;
			// Hazards keep 40 pixels from each side and out of the bottom 200 pixels.
			area.Inflate(-40, 0);
			area.Height -= 200;

			// The timer runs only while fewer than two hazards are listed; inactive ones count
			// until Update drops them.
			if ((IsBossLevel == false) && (hazards.Count < MaxHazards))
			{
				m_HazardTimer -= elapsed;
				if (m_HazardTimer <= 0.0)
				{
					m_HazardTimer = HazardInterval;
					IBHazard hazard = new IBHazard(m_Infos["Mechanoid"]);
					// 30 to 150 degrees points downwards, at most 60 degrees from straight down.
					float angle = MathHelper.ToRadians(RandomHelper.GetRandomFloat(30.0f, 150.0f));
					hazard.Position = new Vector2(RandomHelper.GetRandomFloat(area.Left, area.Right), area.Top);
					hazard.Velocity = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * HazardSpeed;
					hazard.Active = true;
					hazards.Add(hazard);
				}
			}

			foreach (IBHazard hazard in hazards)
			{
				if (hazard.Active)
				{
					hazard.Update(elapsed, area);
				}
			}
		}
		#endregion

		#region Projectiles
		/// <summary>
		/// Takes a free projectile; those with trails only from the first few, for which trail effects exist.
		/// </summary>
		private IBProjectile NewProjectile(string key, bool trail)
		{
			IBProjectile projectile = null;
			// Trail projectiles use only the first three slots, others only later slots; a new one
			// is appended.
			for (int i = trail ? 0 : TrailProjectiles; (i < Projectiles.Count) && (projectile == null); i++)
			{
				if ((Projectiles[i].Active == false) && ((trail == false) || (i < TrailProjectiles)))
				{
					projectile = Projectiles[i] as IBProjectile;
				}
			}
			if (projectile == null)
			{
				if (trail && (Projectiles.Count >= TrailProjectiles))
				{
					// All trail slots busy: the caller gets null and must check.
					return null;
				}
				projectile = new IBProjectile(m_Infos[key]);
				Projectiles.Add(projectile);
			}

			// A reused slot may hold another texture.
			projectile.SetInfo(m_Infos[key]);
			projectile.HasTrail = trail;
			projectile.Deflected = false;
			projectile.Rotation = 0.0f;
			projectile.Active = true;
			projectile.Enabled = true;
			return projectile;
		}

		/// <summary>
		/// Moves the projectiles and hits what they reach.
		/// </summary>
		private void UpdateProjectiles(double elapsed)
		{
			Rectangle area = IBGlobal.PlayArea;
			foreach (IBProjectile projectile in Projectiles)
			{
				if (projectile.Active == false)
				{
					continue;
				}

				projectile.Update(elapsed);
				// Deflected balls pass through the platform.
				if ((projectile.Deflected == false) && m_Platform.Active && projectile.Collides(m_Platform))
				{
					ProjectileHitPlatform(projectile);
				}
				else if (((projectile.Position.X < area.Left) && (projectile.Velocity.X < 0.0f)) ||
				         ((projectile.Position.X > area.Right) && (projectile.Velocity.X > 0.0f)))
				{
					// balls bounce off the walls, the rest end there
					if (projectile.ProjectileType == ProjectileType.Ball)
					{
						projectile.Velocity = new Vector2(-projectile.Velocity.X, projectile.Velocity.Y);
					}
					else
					{
						Remove(projectile);
					}
					// Wall numbers match the balls': 0 left, 2 right.
					EventManager.OnProjectileHitWall(new EventManager.ProjectileHitWallEventArgs(projectile, (projectile.Position.X < area.Left) ? 0 : 2));
				}
				else if ((projectile.Position.Y < area.Top) || (projectile.Position.Y > area.Bottom))
				{
					Remove(projectile);
				}
				else if (projectile.Deflected && (m_Boss != null))
				{
					Vector2 normal;
					int part = m_Boss.HitPart(projectile.Position, projectile.Info.CellWidth / 2.0f, out normal);
					if (part >= 0)
					{
						Remove(projectile);
						// Shielded parts take the projectile without damage.
						if (m_Boss.PartInfos[part].Shielded == false)
						{
							HitBoss();
						}
					}
				}
			}
		}

		/// <summary>
		/// Deflects a boss ball off the platform; other projectiles hit its shields or take a life.
		/// </summary>
		private void ProjectileHitPlatform(IBProjectile projectile)
		{
			if (projectile.ProjectileType == ProjectileType.Ball)
			{
				// the boss's own balls are deflected back up by the platform
				float offset = MathHelper.Clamp((projectile.Position.X - m_Platform.Position.X) / (m_Platform.Info.CellWidth / 2.0f), -1.0f, 1.0f);
				float angle = MathHelper.ToRadians(MaxBounceAngle * offset);
				// Keeps its speed; the angle follows the ball rule.
				projectile.Velocity = new Vector2((float)Math.Sin(angle), -(float)Math.Cos(angle)) * projectile.Velocity.Length();
				projectile.Deflected = true;
				EventManager.OnBallCollided(new EventManager.BallCollisionEventArgs(projectile, m_Platform, -1));
				return;
			}

			Remove(projectile);
			// Each shield takes one projectile before lives are lost.
			if (m_Platform.Shields > 0)
			{
				m_Platform.Shields--;
				m_Platform.Hit();
				EventManager.OnProjectileHitPlatformShield(new EventManager.IBEventArgs(m_Platform));
			}
			else
			{
				LoseLife();
			}
		}
		#endregion

		#region Boss
		/// <summary>
		/// Creates the boss of the level.
		/// </summary>
		private void CreateBoss()
		{
			LevelData level = CurrentLevel;
			List<CompositeObjectPartInfo> parts = m_CompositeInfos[level.Design];
			// The boss's own info holds only the design key; its parts carry the shapes.
			IBObjectInfo info = new IBObjectInfo(level.Design, new List<BitArray>(), new List<CollisionCircle>(), 0, 0,
			                                     Rectangle.Empty, Vector2.Zero, 1, 0, false);

			// Level 5 gives 8 hit points, level 10 gives 10, level 35 gives 20.
			m_Boss = new IBBoss(info, parts, BossBaseHitPoints + 2 * (m_Level / BaseBossLevel - 1));
			// For a root first part, its top edge then sits TopOffset below the play area's top,
			// as its top-left is its position less its handle.
			m_Boss.Position = new Vector2(IBGlobal.PlayArea.Center.X, IBGlobal.PlayArea.Top + parts[0].TopOffset + parts[0].Handle.Y);
			m_Boss.Velocity = new Vector2(BossSpeed, 0.0f);
			m_Boss.Active = true;
			// Places the parts before DestructionArea is first read.
			m_Boss.Update(0.0, m_Platform.Position);
			m_GameObjects[GameObjectType.Boss].Add(m_Boss);

			// First volley after 3 seconds.
			m_BossFireTimer = BossFireMaxTime;
			m_BossDestroying = false;
		}

		/// <summary>
		/// Gets whether the boss smashes balls and fires its own.
		/// </summary>
		private bool BossSmashesBalls
		{
			get
			{
				foreach (CompositeObjectPartInfo info in m_Boss.PartInfos)
				{
					if (info.ProjectileTexture == BossBallKey)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Moves the boss and fires its weapons, or runs its destruction.
		/// </summary>
		private void UpdateBoss(double elapsed)
		{
			if (m_BossDestroying)
			{
				// m_StateTimer is free during play, so it times the explosion.
				m_StateTimer -= elapsed;
				if (m_StateTimer <= 0.0)
				{
					IBBoss boss = m_Boss;
					// Cleared before the level end, so Update no longer runs the boss.
					m_Boss = null;
					Remove(boss);
					EventManager.OnBossLevelCompleted(new EventManager.IBEventArgs(boss));
					BeginLevelEnd();
				}
				return;
			}

			Rectangle area = m_Boss.DestructionArea;
			// Turns only when moving outward, so it doesn't jitter at the edge.
			if (((area.Left < IBGlobal.PlayArea.Left) && (m_Boss.Velocity.X < 0.0f)) ||
			    ((area.Right > IBGlobal.PlayArea.Right) && (m_Boss.Velocity.X > 0.0f)))
			{
				m_Boss.Velocity = -m_Boss.Velocity;
				PlaySound(SoundEffectType.BossMoveEnd);
			}
			m_Boss.Update(elapsed, m_Platform.Position);

			m_BossFireTimer -= elapsed;
			if (m_BossFireTimer <= 0.0)
			{
				// Next volley in 1.5 to 3 seconds.
				m_BossFireTimer = RandomHelper.GetRandomFloat((float)BossFireMinTime, (float)BossFireMaxTime);
				FireBossWeapons();
			}
		}

		/// <summary>
		/// Fires a projectile from each weapon of the boss.
		/// </summary>
		private void FireBossWeapons()
		{
			for (int i = 0; i < m_Boss.PartInfos.Count; i++)
			{
				CompositeObjectPartInfo info = m_Boss.PartInfos[i];
				if (info.WeaponProjection > 0)
				{
					IBProjectile projectile = NewProjectile(info.ProjectileTexture, true);
					if (projectile == null)
					{
						// With all trail slots busy, the rest of the volley is skipped.
						return;
					}

					Vector2 direction = m_Boss.WeaponDirection(i);
					projectile.ProjectileType = (info.ProjectileTexture == BossBallKey) ? ProjectileType.Ball : ProjectileType.Laser;
					// Fires from WeaponProjection pixels out along the aim.
					projectile.Position = m_Boss.PartDatasList[i].Position + direction * info.WeaponProjection;
					// Velocity is per frame at 60 frames a second; this makes it per second.
					projectile.Velocity = direction * info.ProjectileVelocity * 60.0f;
					projectile.Rotation = m_Boss.PartDatasList[i].Rotation;
					if (projectile.ProjectileType == ProjectileType.Laser)
					{
						PlaySound(SoundEffectType.BossLaserFire);
					}
				}
			}
		}

		/// <summary>
		/// Bounces the ball off the boss and hits it; a ball-smashing boss smashes the ball instead.
		/// </summary>
		private void CollideBallWithBoss(IBBall ball, Vector2 previous)
		{
			Vector2 normal = Vector2.Zero;
			int part = (m_Boss == null) ? -1 : m_Boss.HitPart(ball.Position, ball.Radius, out normal);

			// a contact counts once, however long the moving boss stays on the ball
			bool touching = ball.TouchingBoss;
			ball.TouchingBoss = (part >= 0);
			if ((part < 0) || touching)
			{
				return;
			}

			if (m_Boss.PartInfos[part].Shielded)
			{
				PlaySound(SoundEffectType.MetallicHit);
			}
			else if (BossSmashesBalls)
			{
				// the ball is smashed, the boss fires its own and a new ball waits on the platform
				EventManager.OnBallSmashed(new EventManager.IBEventArgs(ball));
				Remove(ball);
				// Taken off the list at once, unlike Remove.
				Balls.Remove(ball);
				HoldNewBall();
				// The boss fires within 1.5 seconds.
				m_BossFireTimer = Math.Min(m_BossFireTimer, BossFireMinTime);
				return;
			}
			else
			{
				HitBoss();
			}

			// Reflects only when moving into the part, so a ball already leaving isn't turned
			// back.
			if (Vector2.Dot(ball.Direction, normal) < 0.0f)
			{
				ball.Direction = Vector2.Reflect(ball.Direction, normal);
			}
			ball.Position = previous;
			ball.FromPlatform = false;
			EventManager.OnBallCollided(new EventManager.BallCollisionEventArgs(ball, m_Boss, -1));
		}

		/// <summary>
		/// Hits the boss, destroying it when its hit points run out.
		/// </summary>
		private void HitBoss()
		{
			m_Boss.Hit();
			AddScore(BossHitScore);
			EventManager.OnBossHit(new EventManager.BossHitEventArgs(m_Boss));

			if (m_Boss.HitPoints <= 0)
			{
				// The explosion reuses m_StateTimer; balls and projectiles go at once.
				m_BossDestroying = true;
				m_StateTimer = BossDestructionTime;
				m_Boss.Velocity = Vector2.Zero;
				m_LevelXP += BossXP;
				AddScore(BossDestroyedScore);
				foreach (IBObject obj in Balls)
				{
					Remove(obj);
				}
				foreach (IBObject obj in Projectiles)
				{
					Remove(obj);
				}
				EventManager.OnBossDestructionSequence(new EventManager.IBEventArgs(m_Boss));
			}
		}
		#endregion

		#region Helpers
		/// <summary>
		/// Counts the objects of a list that are in play.
		/// </summary>
		private static int CountActive(List<IBObject> objects)
		{
			int count = 0;
			foreach (IBObject obj in objects)
			{
				if (obj.Active)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Takes an object out of play.
		/// </summary>
		private void Remove(IBObject obj)
		{
			// Stays listed; Update drops it from most lists at the end of the frame.
			obj.Active = false;
			obj.Enabled = false;
		}

		/// <summary>
		/// Plays a sound effect.
		/// </summary>
		private void PlaySound(SoundEffectType sound)
		{
			EventManager.OnPlaySound(new EventManager.PlaySoundEventArgs(sound));
		}
		#endregion
	}
}
