/*
 * Spawns a helper worker near the train's head for 50 seconds, then turns it over to a
 * PathChooser. The PathChooser steers the worker each Update until it leaves the view, at which
 * point the ability is finished and the worker destroyed. Begin creates and places the worker,
 * OnTimeUp hands it to the bot instead of finishing, and Update drives it afterwards.
 */
using Discord;
using Effects;
using Entities;
using Gameplay;
using Presentation;
using Scripting;
using Statistics;

namespace Screens
{
    public class RobTheBot : TimedPowerUp
    {
        private const float powerUpTime = 50f;
        // The bot's worker takes the fourth player slot, matching its unit index 3.
        private const int botPlayerIndex = 3;
        private Worker human;
        private PathChooser bot;
        private Train train;

        protected override string GetAssetPath()
        {
            return "PowerUps/Bot/Bot";
        }

        public override string DisplayName()
        {
            return "Rob the Bot";
        }

        public RobTheBot(Train train) : base(powerUpTime)
        {
            this.train = train;
        }

        protected override void Begin(UpdateContext game)
        {
            base.Begin(game);
            human = new Worker(3, botPlayerIndex, null, -1);
            // Disables the worker's own state machine so it stays put while the timer runs.
            human.stateMachine.SetActive(false);
            GridPoint2 match;
            // The worker is moved only when a free tile is found; otherwise it keeps the position
            // it was created with.
            if (game.Input.TryFindFreeTile(train.GetHeadPosition(), human, out match, 10, null))
            {
                human.Position2 = game.Input.GetTileCenter(match);
            }
        }

        public override void Update(UpdateContext game)
        {
            base.Update(game);
            // bot stays null until OnTimeUp, so nothing drives the worker while the timer runs.
            if (bot != null)
            {
                if (!TrackMap.IsInsideView(((SceneNode)human).Position2))
                {
                    SetState(AbilityState.Finished);
                    ((Context)human).Destroy(false);
                }
                else
                {
                    bot.Update(game, human);
                }
            }
        }

        protected override void OnTimeUp(UpdateContext game)
        {
            // Replaces the default of finishing the ability; the null check keeps a repeated
            // expiry call from creating a second PathChooser.
            if (bot == null)
            {
                ((ComponentSlot<Worker>)human.stateMachine).SetActive(false);
                bot = new PathChooser();
                bot.SetActive(true);
            }
        }
    }
}
