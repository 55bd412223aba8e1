/*
 * Polls four gamepads, turns sticks, buttons and triggers into ComponentEvents for the selected
 * world, and retries a pending marketplace request about once a second. Update moves current pad
 * states into previous, reads new ones, and HandleInput dispatches according to the static
 * InputMode: NORMAL fires on every frame an input is held, while ONESHOT and DIRECT fire only on
 * the frame it crosses its threshold. Each dispatch records its pad as the last active player. Pad
 * states, the input mode and the marketplace flags are static, so every instance shares them.
 */
using System;
using ForceData;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Force
{
    public class InputHandler
    {
        /// <summary>
        /// Shared by every handler and checked on each HandleInput pass, so a change takes effect
        /// from the next Update.
        /// </summary>
        public static InputModes InputMode = InputModes.NORMAL;

        // One update per second
        private const int UPDATE_INTERVAL = 1000;
        
        /// <summary>
        /// Indexed by PlayerIndex value 0 to 3; the previous array holds the last frame's reading
        /// so the edge-triggered modes can compare the two.
        /// </summary>
        public static GamePadState[] CurrentGamePadState = new GamePadState[4];
        public static GamePadState[] PreviousGamePadState = new GamePadState[4];
        /// <summary>
        /// The pad being scanned in HandleInput, read by DispatchEvent to record the last active
        /// player.
        /// </summary>
        private int currentPlayerIndex;
        /// <summary>
        /// Per pad, true when no gamer signed in to Live is on it; rebuilt from scratch on each
        /// ForceOnlyLivePlayers call.
        /// </summary>
        private static bool[] requestSigning = new bool[4];
        /// <summary>
        /// A marketplace request still waiting to be shown. ShowMarketplace sets it while the Guide
        /// is visible, and the sign-in handler sets it for a Live non-guest. DoAsyncAction clears
        /// it when it acts.
        /// </summary>
        private static bool asyncShowMarketplace = false;
        public WorldManager.World SelectedWorld;
        /// <summary>
        /// Countdown in milliseconds until the next DoAsyncAction.
        /// </summary>
        private int timeToProfileUpdate = UPDATE_INTERVAL;
        /// <summary>
        /// Holds the enum default, PlayerIndex.One, until the first event is dispatched.
        /// </summary>
        private static PlayerIndex lastActivePlayerIndex;

        public InputHandler(WorldManager.World selectedWorld)
        {
            this.SelectedWorld = selectedWorld;
        }

        public void Update(GameTime gameTime)
        {
            // Shifting before reading keeps previous exactly one Update behind. Since the arrays
            // are static, a second handler updating in the same frame would make both arrays equal
            // and silence every edge-triggered event.
            for (int i = 0; i < 4; i++)
            {
                PreviousGamePadState[i] = CurrentGamePadState[i];
                CurrentGamePadState[i] = GamePad.GetState((PlayerIndex)i);
            }

            HandleInput();

            // Milliseconds is the millisecond part of the TimeSpan (0 to 999). At 16 ms per frame
            // the count reaches 8 after 62 frames and -8 on the 63rd, which triggers the reset.
            // The test is strict, so landing exactly on 0 waits one more frame.
            timeToProfileUpdate -= gameTime.ElapsedGameTime.Milliseconds;
            if (timeToProfileUpdate < 0)
            {
                timeToProfileUpdate = UPDATE_INTERVAL;
                DoAsyncAction();
            }
        }

        private static void DoAsyncAction()
        {
            // The flag is cleared before the call, so if the Guide is still visible
            // ShowMarketplace sets it again and the request is retried on the next tick.
            if (asyncShowMarketplace)
            {
                asyncShowMarketplace = false;
                ShowMarketplace(GetLastActivePlayer());
            }
        }

        public static void SetInputMode(InputModes mode)
        {
            InputMode = mode;
        }

        /// <summary>
        /// Vibrate both sticks
        /// </summary>
        /// <param name="scale">Scale between 0 and 1</param>
        public static void Vibration(float scale)
        {
            // Only PlayerIndex.One vibrates, with both motors at the same strength.
            GamePad.SetVibration(PlayerIndex.One, scale, scale);
        }

        /// <summary>
        /// Show the marketplace on the entered player index or all
        /// guests if the player does not allow another player.
        /// </summary>
        /// <param name="index">Player index</param>
        public static void ShowMarketplace(PlayerIndex index)
        {
            try
            {
                // While the Guide is showing, the request is queued for DoAsyncAction instead of
                // opened now.
                if (Guide.IsVisible)
                    asyncShowMarketplace = true;
                else
                    Guide.ShowMarketplace(index);
            }
            catch (Exception)
            {
                // Any exception from the Guide call leads to sign-in prompts on connected pads
                // whose gamer is not signed in to Live.
                ForceOnlyLivePlayers();

                // SignIn the new Sign In Gamer if still no live account is there; the handler is
                // added once, however often the store fails.
                SignedInGamer.SignedIn -= new EventHandler<SignedInEventArgs>(SignedInGamer_SignedIn);
                SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(SignedInGamer_SignedIn);
            }
        }

        private static void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
        {
            // Only a Live, non-guest sign-in queues the request. The marketplace then opens on the
            // next timer tick, not inside this handler.
            if (e.Gamer.IsSignedInToLive && !e.Gamer.IsGuest)
                asyncShowMarketplace = true;
        }

        /// <summary>
        /// Gets the last active player indx or defaults to PlayerIndex.One if there is none active.
        /// </summary>
        /// <returns>Player Index</returns>
        public static PlayerIndex GetLastActivePlayer()
        {
            return lastActivePlayerIndex;
        }

        protected void DispatchEvent(ForceData.ComponentEvent e)
        {
            // Recorded before dispatching, so code reached from the world's dispatch that calls
            // GetLastActivePlayer already sees this pad.
            lastActivePlayerIndex = (PlayerIndex)currentPlayerIndex;
            SelectedWorld.DispatchEvent(e);
        }

        protected static void ForceOnlyLivePlayers()
        {
            // Every pad starts as needing a sign-in, and the loop below clears the flag for each
            // pad with a Live gamer.
            for (int i = 0; i < requestSigning.Length; i++)
            {
                requestSigning[i] = true;
            }

            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer.IsSignedInToLive)
                    requestSigning[(int)gamer.PlayerIndex] = false;
            }

            for (int i = 0; i < CurrentGamePadState.Length; i++)
            {
                // For each connected pad still flagged, asks for one online-only sign-in pane,
                // unless the Guide is already showing.
                if (CurrentGamePadState[i].IsConnected && requestSigning[i] && !Guide.IsVisible)
                    Guide.ShowSignIn(1, true);
            }
        }

        protected void HandleInput()
        {
            // Pads are scanned from 0 to 3 and disconnected ones are skipped. When several pads
            // send input in the same frame, each sends its own events and the highest-indexed one
            // is left as last active player.
            for (int i = 0; i < CurrentGamePadState.Length; i++)
            {
                if (CurrentGamePadState[i].IsConnected)
                {
                    this.currentPlayerIndex = i;

                    // Level-triggered: a held input fires on every frame. A stick held at Y 0.7
                    // for three frames sends three LEFTTHUMBSTICK_UP events, and a diagonal past
                    // 0.5 on both axes sends two events per frame.
                    if (InputMode == InputModes.NORMAL)
                    {
                        // Check for Thumbstick input
                        if (CurrentGamePadState[i].ThumbSticks.Left.Y > 0.5f)
                        {
                            DispatchEvent(ForceData.ComponentEvent.LEFTTHUMBSTICK_UP);
                        }
                        if (CurrentGamePadState[i].ThumbSticks.Left.Y < -0.5f)
                        {
                            DispatchEvent(ForceData.ComponentEvent.LEFTTHUMBSTICK_DOWN);
                        }
                        if (CurrentGamePadState[i].ThumbSticks.Left.X < -0.5f)
                        {
                            DispatchEvent(ForceData.ComponentEvent.LEFTTHUMBSTICK_LEFT);
                        }
                        if (CurrentGamePadState[i].ThumbSticks.Left.X > 0.5f)
                        {
                            DispatchEvent(ForceData.ComponentEvent.LEFTTHUMBSTICK_RIGHT);
                        }

                        if (CurrentGamePadState[i].ThumbSticks.Right.X > 0.5f)
                        {
                            DispatchEvent(ForceData.ComponentEvent.RIGHTTHUMBSTICK_RIGHT);
                        }
                        if (CurrentGamePadState[i].ThumbSticks.Right.X < -0.5f)
                        {
                            DispatchEvent(ForceData.ComponentEvent.RIGHTTHUMBSTICK_LEFT);
                        }
                        if (CurrentGamePadState[i].ThumbSticks.Right.Y > 0.5f)
                        {
                            DispatchEvent(ForceData.ComponentEvent.RIGHTTHUMBSTICK_UP);
                        }
                        if (CurrentGamePadState[i].ThumbSticks.Right.Y < -0.5f)
                        {
                            DispatchEvent(ForceData.ComponentEvent.RIGHTTHUMBSTICK_DOWN);
                        }

                        // Check for button input
                        if (CurrentGamePadState[i].Buttons.A == ButtonState.Pressed)
                        {
                            DispatchEvent(ForceData.ComponentEvent.BUTTON_A);
                        }
                        if (CurrentGamePadState[i].Buttons.B == ButtonState.Pressed)
                        {
                            DispatchEvent(ForceData.ComponentEvent.BUTTON_B);
                        }
                        if (CurrentGamePadState[i].Buttons.Y == ButtonState.Pressed)
                        {
                            DispatchEvent(ForceData.ComponentEvent.BUTTON_Y);
                        }
                        if (CurrentGamePadState[i].Buttons.X == ButtonState.Pressed)
                        {
                            DispatchEvent(ForceData.ComponentEvent.BUTTON_X);
                        }
                        if (CurrentGamePadState[i].Buttons.LeftShoulder == ButtonState.Pressed)
                        {
                            DispatchEvent(ForceData.ComponentEvent.SHOULDER_LEFT);
                        }
                        if (CurrentGamePadState[i].Buttons.RightShoulder == ButtonState.Pressed)
                        {
                            DispatchEvent(ForceData.ComponentEvent.SHOULDER_RIGHT);
                        }
                    }
                    else if (InputMode == InputModes.ONESHOT)
                    {
                        // Check for Thumbstick input
                        if (CurrentGamePadState[i].ThumbSticks.Left.Y > 0.5f && PreviousGamePadState[i].ThumbSticks.Left.Y < 0.5f)
                        {
                            // Edge-triggered: an event fires only when this frame is past 0.5 and
                            // the last was on the other side. Y going 0.3 then 0.7 fires once, and
                            // a second 0.7 does not. A previous value of exactly 0.5 passes
                            // neither test, so moving from 0.5 to 0.6 fires nothing.
                            DispatchEvent(ForceData.ComponentEvent.LEFTTHUMBSTICK_UP);
                        }
                        if (CurrentGamePadState[i].ThumbSticks.Left.Y < -0.5f && PreviousGamePadState[i].ThumbSticks.Left.Y > -0.5f)
                        {
                            DispatchEvent(ForceData.ComponentEvent.LEFTTHUMBSTICK_DOWN);
                        }
                        if ((CurrentGamePadState[i].ThumbSticks.Left.X < -0.5f && PreviousGamePadState[i].ThumbSticks.Left.X > -0.5f)
                            || (CurrentGamePadState[i].Buttons.LeftShoulder == ButtonState.Pressed && PreviousGamePadState[i].Buttons.LeftShoulder == ButtonState.Released))
                        {
                            // In this mode the shoulder buttons stand in for the left stick's
                            // sideways moves and send no SHOULDER events. A stick edge and a
                            // shoulder press in the same frame still produce one event because of
                            // the OR.
                            DispatchEvent(ForceData.ComponentEvent.LEFTTHUMBSTICK_LEFT);
                        }
                        if ((CurrentGamePadState[i].ThumbSticks.Left.X > 0.5f && PreviousGamePadState[i].ThumbSticks.Left.X < 0.5f)
                            || (CurrentGamePadState[i].Buttons.RightShoulder == ButtonState.Pressed && PreviousGamePadState[i].Buttons.RightShoulder == ButtonState.Released))
                        {
                            DispatchEvent(ForceData.ComponentEvent.LEFTTHUMBSTICK_RIGHT);
                        }

                        if (CurrentGamePadState[i].ThumbSticks.Right.X > 0.5f && PreviousGamePadState[i].ThumbSticks.Right.X < 0.5f)
                        {
                            DispatchEvent(ForceData.ComponentEvent.RIGHTTHUMBSTICK_RIGHT);
                        }
                        if (CurrentGamePadState[i].ThumbSticks.Right.X < -0.5f && PreviousGamePadState[i].ThumbSticks.Right.X > -0.5f)
                        {
                            DispatchEvent(ForceData.ComponentEvent.RIGHTTHUMBSTICK_LEFT);
                        }
                        if (CurrentGamePadState[i].ThumbSticks.Right.Y > 0.5f && PreviousGamePadState[i].ThumbSticks.Right.Y < 0.5f)
                        {
                            DispatchEvent(ForceData.ComponentEvent.RIGHTTHUMBSTICK_UP);
                        }
                        if (CurrentGamePadState[i].ThumbSticks.Right.Y < -0.5f && PreviousGamePadState[i].ThumbSticks.Right.Y > -0.5f)
                        {
                            DispatchEvent(ForceData.ComponentEvent.RIGHTTHUMBSTICK_DOWN);
                        }

                        // Check for button input
                        if (CurrentGamePadState[i].Buttons.A == ButtonState.Pressed && PreviousGamePadState[i].Buttons.A == ButtonState.Released)
                        {
                            DispatchEvent(ForceData.ComponentEvent.BUTTON_A);
                        }
                        if (CurrentGamePadState[i].Buttons.B == ButtonState.Pressed && PreviousGamePadState[i].Buttons.B == ButtonState.Released)
                        {
                            DispatchEvent(ForceData.ComponentEvent.BUTTON_B);
                        }
                        if (CurrentGamePadState[i].Buttons.Y == ButtonState.Pressed && PreviousGamePadState[i].Buttons.Y == ButtonState.Released)
                        {
                            DispatchEvent(ForceData.ComponentEvent.BUTTON_Y);
                        }
                        if (CurrentGamePadState[i].Buttons.X == ButtonState.Pressed)
                        {
                            if (PreviousGamePadState[i].Buttons.X == ButtonState.Released)
                                DispatchEvent(ForceData.ComponentEvent.BUTTON_X);
                        }
                    }
                    else if (InputMode == InputModes.DIRECT)
                    {
                        // Check for Thumbstick input
                        if (CurrentGamePadState[i].ThumbSticks.Left.Y > 0.5f && PreviousGamePadState[i].ThumbSticks.Left.Y < 0.5f)
                        {
                            // Stick and face-button edges follow the same rules as ONESHOT, but
                            // here the shoulder buttons send their own SHOULDER events.
                            DispatchEvent(ForceData.ComponentEvent.LEFTTHUMBSTICK_UP);
                        }
                        if (CurrentGamePadState[i].ThumbSticks.Left.Y < -0.5f && PreviousGamePadState[i].ThumbSticks.Left.Y > -0.5f)
                        {
                            DispatchEvent(ForceData.ComponentEvent.LEFTTHUMBSTICK_DOWN);
                        }
                        if (CurrentGamePadState[i].ThumbSticks.Left.X < -0.5f && PreviousGamePadState[i].ThumbSticks.Left.X > -0.5f)
                        {
                            DispatchEvent(ForceData.ComponentEvent.LEFTTHUMBSTICK_LEFT);
                        }
                        if (CurrentGamePadState[i].ThumbSticks.Left.X > 0.5f && PreviousGamePadState[i].ThumbSticks.Left.X < 0.5f)
                        {
                            DispatchEvent(ForceData.ComponentEvent.LEFTTHUMBSTICK_RIGHT);
                        }

                        if (CurrentGamePadState[i].ThumbSticks.Right.X > 0.5f && PreviousGamePadState[i].ThumbSticks.Right.X < 0.5f)
                        {
                            DispatchEvent(ForceData.ComponentEvent.RIGHTTHUMBSTICK_RIGHT);
                        }
                        if (CurrentGamePadState[i].ThumbSticks.Right.X < -0.5f && PreviousGamePadState[i].ThumbSticks.Right.X > -0.5f)
                        {
                            DispatchEvent(ForceData.ComponentEvent.RIGHTTHUMBSTICK_LEFT);
                        }
                        if (CurrentGamePadState[i].ThumbSticks.Right.Y > 0.5f && PreviousGamePadState[i].ThumbSticks.Right.Y < 0.5f)
                        {
                            DispatchEvent(ForceData.ComponentEvent.RIGHTTHUMBSTICK_UP);
                        }
                        if (CurrentGamePadState[i].ThumbSticks.Right.Y < -0.5f)
                        {
                            if (PreviousGamePadState[i].ThumbSticks.Right.Y > -0.5f)
                                DispatchEvent(ForceData.ComponentEvent.RIGHTTHUMBSTICK_DOWN);
                        }

                        // Check for button input
                        if (CurrentGamePadState[i].Buttons.A == ButtonState.Pressed)
                        {
                            if (PreviousGamePadState[i].Buttons.A == ButtonState.Released)
                                DispatchEvent(ForceData.ComponentEvent.BUTTON_A);
                        }
                        if (CurrentGamePadState[i].Buttons.B == ButtonState.Pressed)
                        {
                            if (PreviousGamePadState[i].Buttons.B == ButtonState.Released)
                                DispatchEvent(ForceData.ComponentEvent.BUTTON_B);
                        }
                        if (CurrentGamePadState[i].Buttons.Y == ButtonState.Pressed)
                        {
                            if (PreviousGamePadState[i].Buttons.Y == ButtonState.Released)
                                DispatchEvent(ForceData.ComponentEvent.BUTTON_Y);
                        }
                        if (CurrentGamePadState[i].Buttons.X == ButtonState.Pressed)
                        {
                            if (PreviousGamePadState[i].Buttons.X == ButtonState.Released)
                                DispatchEvent(ForceData.ComponentEvent.BUTTON_X);
                        }
                        if (CurrentGamePadState[i].Buttons.LeftShoulder == ButtonState.Pressed)
                        {
                            // Combined with the trigger check below, pressing the shoulder and
                            // pulling the trigger in the same frame sends SHOULDER_LEFT twice.
                            if (PreviousGamePadState[i].Buttons.LeftShoulder == ButtonState.Released)
                                DispatchEvent(ForceData.ComponentEvent.SHOULDER_LEFT);
                        }
                        if (CurrentGamePadState[i].Buttons.RightShoulder == ButtonState.Pressed)
                        {
                            if (PreviousGamePadState[i].Buttons.RightShoulder == ButtonState.Released)
                                DispatchEvent(ForceData.ComponentEvent.SHOULDER_RIGHT);
                        }
                    }


                    // Fixed button action
                    if (CurrentGamePadState[i].Buttons.Back == ButtonState.Pressed)
                    {
                        // Back and Start come after the mode branches, so they work in every mode
                        // and fire only on the press edge: holding Back sends MENU_BACK once.
                        if (PreviousGamePadState[i].Buttons.Back == ButtonState.Released)
                            DispatchEvent(ForceData.ComponentEvent.MENU_BACK);
                    }

                    if (CurrentGamePadState[i].Buttons.Start == ButtonState.Pressed)
                    {
                        if (PreviousGamePadState[i].Buttons.Start == ButtonState.Released)
                            DispatchEvent(ForceData.ComponentEvent.MENU_START);
                    }

                    // Check for trigger actions (the hack)
                    if (CurrentGamePadState[i].Triggers.Left >= 0.1f)
                    {
                        // Triggers are analog from 0 to 1 and fire once when they reach 0.1 from
                        // below: 0.05 then 0.1 fires. They map to SHOULDER events in every mode,
                        // so in NORMAL a held shoulder button repeats while a held trigger does
                        // not.
                        if (PreviousGamePadState[i].Triggers.Left < 0.1f)
                            DispatchEvent(ForceData.ComponentEvent.SHOULDER_LEFT);
                    }

                    if (CurrentGamePadState[i].Triggers.Right >= 0.1f)
                    {
                        if (PreviousGamePadState[i].Triggers.Right < 0.1f)
                            DispatchEvent(ForceData.ComponentEvent.SHOULDER_RIGHT);
                    }
                }
            }
        }


    }
}
