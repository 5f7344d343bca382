/*
 * Builds one horizontal row for a user, made of a photo, a name label and a MenuPrompt, on the
 * panel colour. Opening the prompt passes the row's user handle to onSelected and then calls
 * MarkDirty on the prompt.
 */
using System;
using Records.Interop;
using Statistics;
using Effects;
using Microsoft.Xna.Framework;
using GameEngine;
using Presentation;
using Components;
using Profiles;
using L;

namespace Game.Terrain
{
    public class PartyInviteItem : StackPanel
    {
        /// <summary>
        /// onSelected decides what choosing this user does. SteamPlatform.ShowFriendPicker passes
        /// either OfferGift or a nickname setter here.
        /// </summary>
        public PartyInviteItem(ViewHandle user, Action<ViewHandle> onSelected)
        {
            ((ContainerBase)this).AddChild(new SteamPhotoWidget(user));
            ((ContainerBase)this).AddChild(new PlayerNameLabel(user));
            MenuPrompt prompt = new MenuPrompt(true);
            ((ContainerBase)this).AddChild(prompt);
            prompt.Opened += (p) =>
            {
                onSelected(user);
                // After reporting the choice, the prompt closes.
                p.MarkDirty();
            };
            // background settings
            Orientation2 = Stacking.Horizontal;
            Padding = new Vector4(0.01f, 0.01f, 0f, 0.01f);
            EnabledColor = MenuFactory2.PanelColor;
        }
    }
}
