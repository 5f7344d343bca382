/*
 * Wraps a layout element in a FadeTransition built with 10f and keeps the RichText inside it, so
 * its text or content can later be swapped through SetText or SetContent.
 */
using GameEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Discord;
using Interop2;
using Profiles;
using Statistics;

namespace Presentation
{
    public class MessageLabel : FadeTransition
    {
        private RichText ComplexText;

        public MessageLabel(RichText s, LayoutElement t) : base(t, 10f)
        {
            this.ComplexText = s;
        }

        public void AppendText(string t)
        {
            this.ComplexText.SetText(t);
        }
        public void ReplaceMessage(ShapeTimeline t)
        {
            this.ComplexText.SetContent(t, true);
        }
    }
}
