/*
 * Drives InputHandler with hand-made GamePadState pairs and checks the actions that an
 * ActionController makes of the resulting events. The Pads subclass writes the previous and
 * current state arrays for one pad and calls HandleInput. Counter maps three events to state
 * increments, so each assertion counts how often an event fired. The store test also uses the
 * Guide and SignedInGamer to check sign-in prompting and the later retry. Every test calls
 * Pads.Release in finally, because the input mode is set through a static method.
 */
using System.Collections.Generic;
using Force.WorldManager;
using ForceData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Force.Tests
{
    [Collection("Game")]
    public class InputTests
    {
        /// <summary>
        /// Puts pad states where InputHandler reads them, since no pad is connected here.
        /// </summary>
        public class Pads : InputHandler
        {
            public Pads(World world)
                : base(world)
            {
            }

            /// <summary>
            /// Only the left stick's Y axis and the left trigger can be set. The right stick, the
            /// right trigger and the D-pad stay at rest.
            /// </summary>
            public static GamePadState State(Buttons buttons, float leftStickY = 0, float leftTrigger = 0)
            {
                return new GamePadState(new GamePadThumbSticks(new Vector2(0, leftStickY), Vector2.Zero), new GamePadTriggers(leftTrigger, 0), new GamePadButtons(buttons), new GamePadDPad());
            }

            /// <summary>
            /// Writes both states for one pad index and runs HandleInput once, so the handler sees
            /// exactly that transition. Passing the same held state twice models a button kept
            /// down.
            /// </summary>
            public void Handle(int pad, GamePadState previous, GamePadState current)
            {
                PreviousGamePadState[pad] = previous;
                CurrentGamePadState[pad] = current;
                HandleInput();
            }

            /// <summary>
            /// A press is the transition from no buttons to the given ones.
            /// </summary>
            public void Press(int pad, Buttons buttons)
            {
                Handle(pad, State(0), State(buttons));
            }

            /// <summary>
            /// Clears all four pads and returns to NORMAL mode, so a test that switched to ONESHOT
            /// or DIRECT does not leave that mode behind.
            /// </summary>
            public void Release()
            {
                for (int i = 0; i < 4; i++)
                    CurrentGamePadState[i] = PreviousGamePadState[i] = new GamePadState();
                SetInputMode(InputModes.NORMAL);
            }
        }

        readonly GameFixture fixture;

        public InputTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Counts BUTTON_A in State 1D, MENU_BACK in State 2D, SHOULDER_LEFT in State 3D.
        /// </summary>
        Entity Counter(World world)
        {
            Entity counter = GameFixture.AddEntity(world, "Counter");
            // OnLoad runs only after Actions holds the map, before any input is handled.
            EntityComponent actions = GameFixture.AddComponent(counter, ComponentType.ActionController, GameFixture.Component("ActionController"));
            actions.SetProperty("Actions", new Dictionary<ComponentEvent, EntityAction>
            {
                { ComponentEvent.BUTTON_A, new EntityAction(ComponentAction.AddState1D) { DataSingle = 1 } },
                { ComponentEvent.MENU_BACK, new EntityAction(ComponentAction.AddState2D) { DataSingle = 1 } },
                { ComponentEvent.SHOULDER_LEFT, new EntityAction(ComponentAction.AddState3D) { DataSingle = 1 } },
            });
            actions.OnLoad();
            return counter;
        }

        [Fact]
        public void HeldButtonRepeatsInNormalModeAndFiresOnceInOneShotAndDirectModes()
        {
            Entity counter = Counter(fixture.NewWorld("Input modes"));
            Pads pads = new Pads(counter.ParentWorld);
            GamePadState held = Pads.State(Buttons.A);
            try
            {
                // In NORMAL mode a button held across both states fires on each HandleInput, so
                // two calls give State 1D = 2.
                pads.Handle(0, held, held);
                pads.Handle(0, held, held);
                Assert.Equal(2, counter.GetProperty<float>("State 1D"));

                // In ONESHOT and DIRECT modes the press fires and the held state that follows does
                // not. Each mode adds one, so 2 + 1 + 1 = 4.
                foreach (InputModes mode in new[] { InputModes.ONESHOT, InputModes.DIRECT })
                {
                    InputHandler.SetInputMode(mode);
                    pads.Press(0, Buttons.A);
                    pads.Handle(0, held, held);
                }
                Assert.Equal(4, counter.GetProperty<float>("State 1D"));

                // The fixed buttons and the triggers fire on their press in every mode.
                pads.Handle(0, Pads.State(Buttons.Back), Pads.State(Buttons.Back));
                // Back held through the previous pass did not fire. This press adds the single
                // count in State 2D, and the release that follows adds none.
                pads.Press(0, Buttons.Back);
                pads.Handle(0, new GamePadState(), new GamePadState());
                // Pad index 2's left trigger going from 0 to 0.5 fires SHOULDER_LEFT once and
                // makes player three the last active player.
                pads.Handle(2, Pads.State(0), Pads.State(0, 0, 0.5f));
                Assert.Equal(1, counter.GetProperty<float>("State 2D"));
                Assert.Equal(1, counter.GetProperty<float>("State 3D"));
                Assert.Equal(PlayerIndex.Three, InputHandler.GetLastActivePlayer());
                // Called only to check that it completes; no effect is asserted.
                InputHandler.Vibration(0.5f);
            }
            finally
            {
                pads.Release();
            }
        }

        [Fact]
        public void StoreAsksToSignInWhenItFailsWaitsWhileTheGuideIsOpenAndOpensOnSignIn()
        {
            World world = fixture.NewWorld("Store");
            Pads pads = new Pads(world);
            SignedInGamer gamer = null;
            try
            {
                // A press of no buttons and then B on pad 0 leaves player one as the last active
                // player.
                pads.Press(0, 0);
                pads.Press(0, Buttons.B);
                Assert.Equal(PlayerIndex.One, InputHandler.GetLastActivePlayer());

                // With no gamer signed in, the request opens the Guide.
                InputHandler.ShowMarketplace(PlayerIndex.One);
                Assert.True(Guide.IsVisible);

                // While the sign-in pane is open the request waits; the gamer's sign-in closes the
                // pane, and the store opens on the next once-a-second pass.
                InputHandler.ShowMarketplace(PlayerIndex.One);
                gamer = SignedInGamer.SignIn(PlayerIndex.One, true, false);
                Assert.False(Guide.IsVisible);
                // Two passes of Time(0, 600) are needed. After the first the Guide stays closed;
                // the second opens the store.
                pads.Update(GameFixture.Time(0, 600));
                Assert.False(Guide.IsVisible);
                pads.Update(GameFixture.Time(0, 600));
                Assert.True(Guide.IsVisible);
            }
            finally
            {
                // The gamer is signed out only if the sign-in line was reached.
                if (gamer != null)
                    gamer.SignOut();
                Guide.IsVisible = false;
                pads.Release();
            }
        }
    }
}
