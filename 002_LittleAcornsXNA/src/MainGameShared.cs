/*
 * Joins the XNA host to the game. It registers itself as the shared instance, wires content and
 * graphics into CBase, creates CGame and applies any restore state. It also routes gamer sign-in,
 * sign-out, music player and title-update events into CStats, CGame and Guide message boxes.
 * Initialize must be called once before use, since it creates the m_AcornsGame that CanExit and
 * the sign-out handler rely on. Several platform features here return fixed values, such as no
 * accelerometer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
	/// <summary>
	/// Carried across a restart through the static s_restoreState; Initialize copies it into the
	/// new CGame.
	/// </summary>
	public class RestoreState
	{
		public ERestoreFlag eFlags;
		public int iLevel;
		public bool bVideoPlaying;
	}

	public class MainGameShared : MainGameSharedBase
	{
		public const string rehydrate_token = "rehydrate";
		public static int TitleId = 1161892754;

		public ContentManager 	 m_Content;
		public GraphicsDevice  m_Graphics;
		public CGame 		   m_AcornsGame;
		public Main 		   m_XNAGame;
		public static bool s_bIsTrial = false;

		private bool bVideoPlaying;
		public static RestoreState s_restoreState;

		public bool GamerServiceAvailable ()
		{
			return m_bGamerServiceAvailable;
		}
	
		public bool CanExit()
		{
			// Exit is allowed only from the title screen.
			return m_AcornsGame.IsTitleScreen ();
		}

		public static void ShowMarketplace ()
		{
			try {
				// Any exception from the Guide is swallowed, so a failed marketplace call does
				// nothing.
				Guide.ShowMarketplace (TwoDeeXNA.CInput.s_ActivePlayerIndex);
			} catch (Exception) {
			}
		}

		public override PlayerIndex GetActivePlayerIndex ()
		{
			return mActivePlayerIndex;
		}
		
		private bool m_bShowPlaybackError = true;
		private PlayerIndex mActivePlayerIndex;
		public static bool s_bPromptIfMusicPlayerActive = true;
		private bool bAsked;
		private bool m_bGamerServiceAvailable = true;

		public MainGameShared( )
			: base()
		{
			// The first instance created wins; later ones leave Instance unchanged.
			if ( MainGameSharedBase.Instance == null )
			{
				MainGameSharedBase.Instance = this;
			}
		}

		public void CheckTrial()
		{
			s_bIsTrial = Guide.IsTrialMode;
		}
		
		public void Initialize( Game g, GraphicsDevice gd, ContentManager cm )
		{
			// The trial flag is read here; CheckTrial refreshes it later.
			s_bIsTrial = Guide.IsTrialMode;

			m_XNAGame = g as Main;
			m_Content = cm;
			m_Graphics = gd;
			CBase.Initialize( this, m_Graphics, m_Content );

			CSoundSystem.GetMusicPlayer().PromptGameHasControl += 
				new EventHandler<EventArgs>(MusicManagerPromptGameHasControl);
			CSoundSystem.GetMusicPlayer().PlaybackFailed +=
				new EventHandler<EventArgs>(MusicManagerPlaybackFailed);
			
			m_AcornsGame = new CGame();
			
			// Restore data is copied before m_AcornsGame.Initialize below, so it is in place when
			// the game initializes.
			if ( s_restoreState != null )
			{
				m_AcornsGame.m_eRestoreFlags = s_restoreState.eFlags;
				m_AcornsGame.m_iSavedLevel = s_restoreState.iLevel;
				bVideoPlaying = s_restoreState.bVideoPlaying;
			}
			
			SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>( GamerSignedInCallback );
			SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>( GamerSignedOutCallback );
			
			try
			{
				// A required title update goes to HandleUpdateException; any other failure is
				// ignored and startup continues.
				GamerServicesDispatcher.WindowHandle = m_XNAGame.Window.Handle;
				GamerServicesDispatcher.Initialize(m_XNAGame.Services);
 			}
			catch(GameUpdateRequiredException)
			{
				HandleUpdateException();
 			}
			catch(System.Exception)
			{
			}
			
			m_AcornsGame.Initialize();
		}
		
		public void Update()
		{
		}
		
		public override void Exit()
		{
			m_XNAGame.Exit();
		}

		public override bool IsActive()
		{
			return m_XNAGame.IsActive;
		}
		
		protected void GamerSignedInCallback(Object sender, SignedInEventArgs args)
		{
			SignedInGamer Gamer = args.Gamer;
			if ( Gamer != null )
			{
				// Stat authentication follows whether the event carries a gamer.
				CStats.SetAuth( true );
			}
			else
			{
				CStats.SetAuth( false );
			}
		}
		
		protected void GamerSignedOutCallback(Object sender, SignedOutEventArgs args)
		{
			// The game learns which pad signed out before stat authentication is cleared.
			m_AcornsGame.PlayerHasSignedOut(args.Gamer.PlayerIndex);
			CStats.SetAuth( false );
		}
	

		public void PlayVideo(string filename)
		{

		}

		public bool VideoFinished()
		{
			return !bVideoPlaying;
		}

		public void OpenUrl(string url)
		{
		}

		public static bool IsAccelerometerAvailable()
		{
			return false;
		}

		public void StartAccelerometer()
		{

		}

		public void StopAccelerometer()
		{
		
		}

		public Microsoft.Xna.Framework.Vector3 GetAccelerometerData()
		{
			return Vector3.Zero;
		}
		
		private bool displayTitleUpdateMessage = true;

		public void HandleUpdateException()
		{
			if ( displayTitleUpdateMessage )
			{
				// perform 'pre-warning' update exception handling, telling user
				// that they need to load a new version of their game
				try
				{
					if ( !Guide.IsVisible )
					{
						// stop any outstanding stat activity - they'll be no longer valid
						CStats.SetAuth(false);
						
						// configure the title update message box
						List<string> buttons = new List<string>(); 
						buttons.Add( CLocaliser.GetString("BUTTON_NO") );
						buttons.Add( CLocaliser.GetString("BUTTON_YES") );
						// Cleared only when the box is actually requested; if the Guide was
						// visible, the warning stays armed for a later call.
						displayTitleUpdateMessage = false;
						// Buttons are No then Yes, with Yes (index 1) as the default.
						Guide.BeginShowMessageBox( CLocaliser.GetString("UI_WP7_REQUIREDTITLEUPDATE"), CLocaliser.GetString("TEXT_REQUIREDTITLEUPDATE"), buttons, 1, MessageBoxIcon.Alert, UpdateDialogGetMBResult, null ); 
					}
				} 
				catch(Exception)
				{
				}
 			}
		}
		
		private void UpdateDialogGetMBResult(IAsyncResult userResult)
		{
		}
		
		private void MusicManagerPromptGameHasControl(Object sender, EventArgs e)
		{
			if ( s_bPromptIfMusicPlayerActive && !Guide.IsVisible )
			{
				// A static flag, so the prompt is offered at most once per run, across all
				// instances.
				s_bPromptIfMusicPlayerActive = false;
				
				string h1 = CLocaliser.GetString("UI_MUSIC_PROMPT_TITLE");
				string msg = CLocaliser.GetString("UI_MUSIC_PROMPT_MSG");
				string[] buttons = new string[2] { CLocaliser.GetString("UI_GENERAL_YES"), CLocaliser.GetString("UI_GENERAL_NO") };
				
				Guide.BeginShowMessageBox( h1, msg, buttons, 0, MessageBoxIcon.None, result => 
				{
					int? ret = Guide.EndShowMessageBox(result); 
					// Button 0 is Yes; choosing it stops the system media player, and any error
					// from the stop is ignored.
					if ( ret.HasValue && ret.Value == 0 )
					{
						try
						{
							MediaPlayer.Stop();
						} 
						catch (Exception)
						{
						}
					}
				}, null );
			}
		}
		
		private void MusicManagerPlaybackFailed(Object sender, EventArgs e)
		{
			// m_bShowPlaybackError starts true and is cleared when the error box is shown, so the box
			// appears at most once.
			if ( m_bShowPlaybackError && !Guide.IsVisible )
			{
				m_bShowPlaybackError = false;
				Guide.BeginShowMessageBox( CLocaliser.GetString("UI_MUSIC_ERROR_TITLE"), CLocaliser.GetString("UI_MUSIC_ERROR_MSG"), new string[1] { CLocaliser.GetString("UI_GENERAL_OK") }, 0, MessageBoxIcon.None, null, null );
			}
		}
		
	}
}
