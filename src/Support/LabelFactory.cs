/*
 * Builds overlay labels for player names, emoji, message blocks, two-line summaries and an invite
 * prompt. Most builders make a content node and hand it to Wrap, which uses MakeOfComponents to
 * put the content and an optional Interop2.Spacer tab into a StackPanel, then wraps that in a
 * FadeTransition with DefaultSpacing. The message builders go through CreateMessageBlock instead
 * and return a MessageLabel that keeps the RichText for later edits. The emoji builders fall back
 * to the Buttons/DEBUG asset when LoadSettings returns null.
 */
using System.Collections.Generic;
using System.Text;
using Callbacks;
using Contracts;
using Discord;
using Effects;
using GameEngine;
using Gameplay;
using Interop2;
using Microsoft.Xna.Framework;
using Presentation;
using Profiles;
using Protocols;
using Statistics;

namespace Support
{
    static class LabelFactory
    {
        /// <summary>
        /// Used both as the StackPanel MaxSize and as the value passed to each FadeTransition.
        /// </summary>
        public const float DefaultSpacing = 10;

        /// <summary>
        /// Gives the content the overlay colour, so it matches the Spacer triangles. The Spacer
        /// gets the same alignment, so its Measure and Draw pick matching shapes.
        /// </summary>
        static StackPanel MakeOfComponents(LayoutElement input, bool useCloseButton = true, Align pFlexAlign = Align.CenterH | Align.Down)
        {
            StackPanel o = new StackPanel();
            ((ContainerBase)o).AddChild(input);
            o.Orientation = AxisMatch.Horizontal | AxisMatch.Vertical;
            o.Alignment = pFlexAlign;
            o.MaxSize = DefaultSpacing;
            // With Right alignment the panel stacks horizontally and the tab's orientation becomes
            // Vertical.
            if (pFlexAlign.HasFlag(Align.Right)) 
            {
                o.Orientation2 = Stacking.Horizontal;
            }
            input.Color = MenuFactory2.OverlayColor;

            if (useCloseButton)
            {
                var closeTab = new Interop2.Spacer
                {
                    Alignment = pFlexAlign
                };
                if (pFlexAlign.HasFlag(Align.Right)) 
                {
                closeTab.Orientation = AxisMatch.Vertical;
                }
                ((ContainerBase)o).AddChild(closeTab);
            }
            return o;
        }
        public static FadeTransition Wrap(LayoutElement pContent, bool useCloseButton = true, Align pFlexAlign = Align.CenterH | Align.Down)
        {
            return new FadeTransition(MakeOfComponents(pContent, useCloseButton, pFlexAlign), DefaultSpacing);
        }
        public static FadeTransition CreatePlayerLabel(string pContent, Worker Parent)
        {
            NodeBuilder panelComponent = NodeBuilder.CreateStyled(null, null, null, null, null, null, null, null, Stacking.Horizontal)
                .WithStyle((ImageElement)new TextureLabel(Parent.leaderboardNameProperty.GetOrDefault((string)null, Parent), pContent, 0.055f, false),
                    null, new Vector4(0.02f), null, null, null, null, Align.Left | Align.CenterV, AxisMatch.None);
            // The ping indicator is added only when the EnablePingView setting is on and the
            // worker is neither forced single-player nor zoomed in.
            if (GameContext.GetCurrent().GetSettings().GetBoolForMode("EnablePingView", false, true) && !Parent.ForceSinglePlayer && !Parent.IsZoomedIn)
            {
                panelComponent.WithStyle((RichText)new ConnectionStatusNode(Parent.GroupId.Get(Parent)), null, new Vector4(0.02f, 0f, 0.01f, 0f), null, null, null, null, Align.Right | Align.CenterV, AxisMatch.None, null, 2f);
            }

            if (Parent.GroupId.IsSet(Parent))
            {
                // The crown needs both checks: the worker must have a group, and its group id must
                // equal the host's GetAttempts(), the master client.
                if (Parent.GroupId.Get(Parent) == GameApp.GetActiveHost().GetAttempts())
                {
                    // The crown is loaded from Emoji/Crown at CrownScale (0.06), with 0.02 in the
                    // padding's Z component.
                    ScalableNode emoji = new ScalableNode(GameContext.GetCurrent().GetScreenManager().LoadSettings("Emoji/Crown"), CrownScale);
                    emoji.Padding.Z = 0.02f;
                    panelComponent.WithStyle((LayoutElement)emoji);
                }
            }


            // Wrap uses its defaults here: a Spacer tab and CenterH | Down alignment.
            return Wrap((StackPanel)panelComponent);

        }
        public static FadeTransition CreateEmojiLabel(string name)
        {
            var t = GameContext.GetCurrent().GetScreenManager().LoadSettings("Emoji/" + name);
            // A missing emoji falls back to the DEBUG button image instead of passing null on.
            if (t == null)
            {
                t = GameContext.GetCurrent().GetScreenManager().LoadSettings("Buttons/DEBUG");
            }
            return Wrap(new ScalableNode(t, 0.12f) { Padding = new Vector4(0.01f) });
        }
        /// <summary>
        /// Same as CreateEmojiLabel, but with a size and padding chosen by the caller instead of
        /// 0.12 and 0.01.
        /// </summary>
        public static FadeTransition CreateSizedEmojiLabel(string name, float cSize, Vector4 cPadding)
        {
            var t = GameContext.GetCurrent().GetScreenManager().LoadSettings("Emoji/" + name);
            if (t == null)
            {
                t = GameContext.GetCurrent().GetScreenManager().LoadSettings("Buttons/DEBUG");
            }
            return Wrap(new ScalableNode(t, cSize) { Padding = cPadding});
        }
        public static FadeTransition CreateEmojiPair(string pLeftEmoji, string pRightEmoji)
        {
            var tLeft = GameContext.GetCurrent().GetScreenManager().LoadSettings("Emoji/" + pLeftEmoji);
            var tRight = GameContext.GetCurrent().GetScreenManager().LoadSettings("Emoji/" + pRightEmoji);
            // Each side falls back on its own, so one missing emoji does not affect the other.
            if (tLeft == null)
            {
                tLeft = GameContext.GetCurrent().GetScreenManager().LoadSettings("Buttons/DEBUG");
            }
            if (tRight == null)
            {
                tRight = GameContext.GetCurrent().GetScreenManager().LoadSettings("Buttons/DEBUG");
            }

            // The left emoji's padding is set to zero explicitly, while the right one uses
            // WithStyle's default, inside a panel padded by 0.01.
            return Wrap((StackPanel)NodeBuilder.CreateStyled(new Vector4(0.01f)).WithStyle((LayoutElement)new ScalableNode(tLeft, 0.12f), new Vector4(0f, 0f, 0f, 0f)).WithStyle((LayoutElement)new ScalableNode(tRight, 0.12f)));


        }
        public static MessageLabel CreateMessageLines(List<SpriteAnimation> pContent)
        {
            // With zero entries, Insert would get a count of -1 and throw
            // ArgumentOutOfRangeException.
            if (pContent.Count == 0)
            {
                return CreateEmptyMessage("");
            }
            return CreateMessageBlock(new ShapeTimeline(new StringBuilder("\uE000").Insert(1, "\n\uE000", pContent.Count - 1).ToString(), pContent),
                new Vector4(0.0115f, 0.030f, 0.0015f, 0),
                useCloseButton: false,
                pFontScale: 3.7f);
        }

        public static MessageLabel WrapMessage(ShapeTimeline pContent, bool pCustomBackground = false)
        {
            return CreateMessageBlock(pContent, new Vector4(0.025f, 0.035f, 0.025f, 0.025f), pCustomBackground, 3f);
        }

        /// <summary>
        /// Add discord link to bottom right
        /// </summary>
        public static FadeTransition CreateDiscordInvite(Worker content)
        {

            // The prompt combines the JoinOurDiscord text with the MainAction button for the
            // current controller groups.
            var outerButton = new RichText(Strings.BuildPromptForCurrentGroups(Strings.GetText(Strings.Instance.JoinOurDiscord), new ControllerState.Button[] { ControllerState.Button.MainAction }), false);

            outerButton.FontScale = 3f;

            // Vertical stack: a Profiles.Spacer 1.2 wide, then the hint text at font scale 3, then
            // the prompt aligned right with 0.05 in the padding's Y component.
            var ol = NodeBuilder.CreateStyled(new Vector4(0.025f), null, null, null, null, null, null, null, Stacking.Vertical)
                .WithStyle((LayoutElement)new Profiles.Spacer(new Vector2(1.2f, 0)))
                .WithStyle(new TextLabel(Strings.GetText(Strings.Instance.JoinDiscordHint), false), null, null, null, null, null, null, null, null, true, 3f, false);


            return Wrap((StackPanel)ol.WithStyle(outerButton, null, new Vector4(0f, 0.05f, 0f, 0f), null, null, null, null, Align.Right | Align.CenterV, AxisMatch.None, null, null));
        }

        public static MessageLabel CreateMessageBlock(ShapeTimeline pContent, Vector4 pBackgroundPadding, bool useCloseButton, float pFontScale = 3f)
        {
            // useCloseButton goes only to the RichText. MakeOfComponents runs with its defaults,
            // so the Spacer tab and CenterH | Down alignment always apply here.
            RichText o = new RichText(pContent, useCloseButton);
            o.FontScale = pFontScale;
            o.Padding = pBackgroundPadding;
            var content = MakeOfComponents(o);
            return new MessageLabel(o, content);
        }

        public static FadeTransition CreateTwoLabels(string pFontLine1, string pFontLine2, bool lightRed = false, float pFontScale = 1.8f, float pFontScale2 = 3f)
        {
            if (lightRed)
            {
                // lightRed shrinks the first line, so 1.8 becomes 1.47, and switches both lines to
                // the summary paddings, whose W components are negative.
                pFontScale -= 0.33f;
            }
            var o = new TextLabel(pFontLine1, false);
            o.FontScale = pFontScale;
            o.Padding = lightRed ? _SummaryFontLine1Padding : new Vector4(0.025f, 0.035f, 0.025f, 0);
            if(lightRed)
            o.GetHorizontalSpace();
            var o2 = new TextLabel(pFontLine2, false);
            o2.FontScale = pFontScale2;
            o2.Padding = lightRed ? _SummaryFontLine2Padding : new Vector4(0.025f, 0.035f, 0.025f, 0.025f);
            if (lightRed)
                o2.GetHorizontalSpace();

            // The two lines are stacked in a plain StackPanel before Wrap adds the tab.
            StackPanel completeFinalBox = new StackPanel();
            ((ContainerBase)completeFinalBox).AddChild(o);
            ((ContainerBase)completeFinalBox).AddChild(o2);

            return Wrap(completeFinalBox);
        }

        public static FadeTransition CreateLabel(string pFontLine1,
            float pFontScale = 3f)
        {

            TextLabel box = new TextLabel(pFontLine1, false);
            box.FontScale = pFontScale;
            box.Padding = new Vector4(0.025f, 0.035f, 0.025f, 0.025f);
            // Right | CenterV makes MakeOfComponents stack horizontally, and makes the Spacer
            // measure double height and draw two triangles offset along Y.
            return Wrap(box, true, Align.Right | Align.CenterV);


        }
        public static MessageLabel CreateEmptyMessage(string pContent = "")
        {
            // Empty text with an empty animation list gives a blank block; CreateMessageLines
            // returns one for an empty list.
            return WrapMessage(new ShapeTimeline(pContent, new List<SpriteAnimation>()), false);
        }

        /// <summary>
        /// Shared sizes: the crown scale and the two paddings CreateTwoLabels uses when lightRed is
        /// set.
        /// </summary>
        static float CrownScale = 0.06f;
        static Vector4 _SummaryFontLine1Padding = new Vector4(0.015f, 0.01f, 0.015f, -0.01f);
        static Vector4 _SummaryFontLine2Padding = new Vector4(0.015f, 0f, 0.015f, -0.005f);

    }
}
