/*
 * Draws an on-screen list of players, one row per group, with body icons, a name label, a
 * connection status and an optional crown. Initialize subscribes to player joins and leaves, which
 * mark the list dirty. Each frame, Draw calls DrawOverlay. That method rebuilds the panel tree
 * when the list is dirty or a state hash over the players has changed, then re-lays it out. Draw
 * then interrupts the caller's sprite batch to render the panel and restarts it afterwards.
 * BuildNameplates filters and groups the players, and BuildRow and CreateWorkerIcon turn each
 * group into a row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameEngine;
using Scripting;
using Rendering;
using Effects;
using Gameplay;
using Protocols;
using Profiles;
using Statistics;
using Support;
using Contracts;
using Presentation;
using Callbacks;

namespace Interop2
{
    /// <summary> Displays a list of players grouped together </summary>
    public class NameplateHud : Context, Rendering.IEventListener
    {
        /// <summary>
        /// Filter over Worker entities created in Initialize; additions and removals clear
        /// isListValid.
        /// </summary>
        EntityFilter<Worker> workers;
        /// <summary>
        /// Top-level panel that is measured, arranged and drawn; its only child is contentPanel.
        /// </summary>
        StackPanel rootPanel;
        /// <summary>
        /// Holds the current nameplate list; it is cleared and refilled whenever the list is
        /// rebuilt.
        /// </summary>
        StackPanel contentPanel;
        /// <summary>
        /// False means the next DrawOverlay rebuilds the list; Draw draws nothing until a rebuild
        /// has set it back to true.
        /// </summary>
        bool isListValid;
        /// <summary>
        /// Hash from the previous DrawOverlay; a different value forces a rebuild.
        /// </summary>
        long lastStateHash;

        /// <summary> Layer the element is presented on </summary>
        public Layer PresentationMode
        {
            // Always returns Layer.Back.
            get
            {
                return Layer.Back;
            }
        }

        /// <summary> Instantiate Element with defined constraints </summary>
        public NameplateHud() : base( Switch.Off )
        {
            // Initialize root panel
            rootPanel = new StackPanel();
            // Zero padding and margin on the root leave all spacing to the content panel and the
            // list built in BuildNameplates.
            rootPanel.Padding     = Vector4.Zero;
            rootPanel.Margin      = Vector4.Zero;
            rootPanel.Orientation = ( AxisMatch.Horizontal | AxisMatch.Vertical );
            rootPanel.Alignment   = ( Align.Left  | Align.Up   );
            // The root is its own owner node.
            rootPanel.OwnerNode   = rootPanel;

            // Initialize content panel
            contentPanel = ( StackPanel )NodeBuilder.CreateStyled( null, null, null, null, null, null, ( Align.Right | Align.Down ), AxisMatch.None, null, null );

            ( ( ContainerBase )rootPanel ).AddChild( contentPanel );
        }

        /// <summary>
        /// Shared handler for both added and removed workers; the worker itself is ignored because
        /// the whole list is rebuilt.
        /// </summary>
        private void OnWorkersChanged( Worker worker )
        {
            isListValid = false;
        } // OnWorkersChanged
        
        /// <inheritdoc/>
        public override void Initialize()
        {
            // Base setup runs before CreateFilter is used.
            base.Initialize();

            // Track joining and leaving players
            workers = CreateFilter<Worker>( false );
            // Subscriptions are registered before Refresh, so any additions Refresh reports
            // already reach OnWorkersChanged.
            workers.SubscribeAdded( OnWorkersChanged );
            workers.SubscribeRemoved( OnWorkersChanged );
            workers.Refresh();

            // Steam username display setting
            if ( GameContext.GetCurrent().GetSettings().GetIntForMode( "SteamNameDisplay", 0, 1 ) != 2 )
            {
                // Any value other than 2 for this setting puts the element to sleep.
                SetAwake( false );
            }

            // Collects every NameplateHud under the last entity in the current entity list; all of
            // them except this one are put to sleep, so this instance is the only one left awake
            // among them.
            var huds = GameContext.GetCurrent().GetEntities().ToList().Last().EnumerateOfType<NameplateHud>().ToList();
            for ( int i = 0; i < huds.Count; i++ )
            {
                if ( huds[ i ] != this )
                {
                    huds[ i ].SetAwake( false );
                }
            }
        } // Initialize

        /// <summary>
        /// Runs before every Draw: it refreshes the list when needed and makes sure the root panel
        /// is arranged.
        /// </summary>
        public void DrawOverlay( UpdateContext context )
        {
            // The view manager is used only for its batcher scale in the hash; the layout below
            // queries it again.
            BlueprintRenderer renderer = GameContext.GetCurrent().GetViewManager();
            float aspect;                                               // Scaling factor
            LayoutElement.LayoutContext layout;

            // Dirty hash function for changed players
            if ( isListValid ) 
            {
                // Base hash
                long stateHash = GameApp.GetActiveHost().GetAttempts();
                // The batcher scale is hashed so that a scale change also forces a rebuild.
                stateHash ^= Scalar.ToBits( renderer.Batcher.Scale );

                // Player states
                context.Input.GetUnits().ForEach( worker =>
                {
                    // Each worker flips the bit for its id and mixes in the time of its latest
                    // display-name change; C# masks a long shift count to 6 bits, so ids 0 and 64
                    // flip the same bit.
                    stateHash ^= ( 1L << worker.GetWorkerId() ) ^ Scalar.ToBits( ( float )worker.displayNameProperty.GetLatestTime() );
                } );
                context.Input.GetUnits().ForEach( worker =>
                {
                    string displayName = worker.GetDisplayName();
                    if ( displayName != null )
                    {
                        // The multiply-by-31 step makes the order of workers and names affect the
                        // hash, which plain XOR would not.
                        stateHash = stateHash * 31L + displayName.GetHashCode();
                    }
                    if ( worker.GroupId.IsSet( worker ) )
                    {
                        // Grouped workers add an extra multiply, so gaining or losing a group
                        // changes the hash even when names are unchanged.
                        stateHash *= 31L;
                    }
                } );

                // Update?
                if ( lastStateHash != stateHash )
                {
                    // Only a changed hash clears the flag; the new hash is stored so the same
                    // state does not trigger another rebuild.
                    isListValid   = false;
                    lastStateHash = stateHash;
                }
            }

            // Populate panel with players
            if ( !isListValid )
            {
                // Clear previous and make new player list
                contentPanel.ClearChildren();
                ( ( ContainerBase )contentPanel ).AddChild( BuildNameplates( context.Input.GetUnits() ) );

                // Ready to display data
                isListValid = true;
            }

            // The layout space is the aspect ratio by 1, so height is the unit. For example,
            // 1920x1080 gives about (1.778, 1), which becomes (0.889, 0.5) when the batcher scale
            // is 2.
            aspect = ( float )GameContext.GetCurrent().GetViewManager().ViewportWidth / ( float )GameContext.GetCurrent().GetViewManager().ViewportHeight;
            layout = new LayoutElement.LayoutContext( new Vector2( aspect, 1f ) / GameContext.GetCurrent().GetViewManager().Batcher.Scale );
            // Measure and arrange repeat until the panel reports it is arranged, so the layout is
            // settled before it is updated and drawn.
            while ( !rootPanel.IsArranged )
            {
                ( ( LayoutElement )rootPanel ).EnsureMeasured( layout );
                ( ( LayoutElement )rootPanel ).ArrangeHorizontal( layout.AvailableSize.X );
                ( ( LayoutElement )rootPanel ).ArrangeVertical( layout.AvailableSize.Y );
            }

            // The update runs with no controller.
            rootPanel.Update( context.Time, ( Controller )null );
        } // DrawOverlay

        /// <summary>
        /// DrawOverlay runs first on every frame, even when the checks below then skip drawing.
        /// </summary>
        public void Draw( FrameContext frame )
        {
            // Pre-draw scene update
            DrawOverlay( frame );

            // With the debug mode flag set, nothing is drawn, but the list is still kept current.
            if ( GameContext.GetCurrent().GetDebugModeFlag() ) 
            {
                return;
            }

            // Cease if we still need to ready for display
            if ( !isListValid ) 
            {
                // A list that is still marked invalid is not drawn.
                return;
            }

            // An unarranged root panel would have no valid layout to draw.
            BlueprintRenderer renderer = frame.Input2;
            if ( !rootPanel.IsArranged ) 
            {
                return;
            }

            // Restart the batch for the overlay
            OverlayRenderer overlay = renderer.Batcher;
            // The caller's open sprite batch is ended before the overlay target is drawn;
            // otherwise the two batches would overlap.
            overlay.GetSpriteBatch().End();
            overlay.DrawOverlayTarget( ( SamplerState )null, ( BlendState )null );

            // Draw list
            rootPanel.Draw( overlay, frame.Time, Vector2.Zero, 1f );
            
            // The overlay batch is closed before the sprite batch is restarted below.
            overlay.EndBatch();

            // Restore draw order
            overlay.GetSpriteBatch().Begin( SpriteSortMode.Deferred, BlendState.AlphaBlend );
        } // Draw

        /// <summary>
        /// Builds one row: the group's body icons, then the first worker's name label, a connection
        /// status node for groupId, and finally a crown or an empty label.
        /// </summary>
        private LayoutElement BuildRow( int groupId, IEnumerable<Worker> row )
        {
            // Label height is iconSize times labelScale: 0.03 × 0.85 = 0.0255.
            float iconSize   = 0.03f;
            float labelScale = 0.85f;

            // Content spacing
            var spacing = new Vector4( 0f, 0f, 0.01f, 0f );
            // The row builder has a bottom margin (W) of 0.005.
            NodeBuilder builder = NodeBuilder.MaxLayout();
            builder.GetNode().Margin.W = 0.005f;

            // First player of the group
            Worker first = row.First();

            // Crown for the local group, empty label otherwise
            LayoutElement crown = null;
            // The crown is shown only when the first worker has a group id and that id equals the
            // active host's GetAttempts value; any other row gets an empty text label in its
            // place.
            if ( first.GroupId.IsSet( first ) && first.GroupId.Get( first ) == GameApp.GetActiveHost().GetAttempts() )
            {
                crown = new ScalableNode( GameContext.GetCurrent().GetScreenManager().LoadSettings( "Emoji/Crown" ), 0.03f );
                crown.Padding.X = 0.005f;
            }
            else
            {
                crown = new TextLabel( "", false );
            }

            // Both paths below build the same row layout.
            string name;
            // Replays, hidden players, or ping view being turned off all take this branch.
            if ( IsReplayed || first.IsHidden || !GameContext.GetCurrent().GetSettings().GetBoolForMode( "EnablePingView", false, true ) )
            {
                // Username
                name = first.GetDisplayName();
                // An empty display name is shown as "-".
                if ( name == string.Empty )
                {
                    name = "-";
                }

                // Each element gets half the spacing vector, (0, 0, 0.005, 0).
                return ( StackPanel )builder.WithStyle(
                    // Player icons
                    ( StackPanel )NodeBuilder.Create().WithChildren( row.Select<Worker, LayoutElement>( CreateWorkerIcon ) ),
                    null,
                    spacing / 2f,
                    null,
                    null,
                    null,
                    null,
                    Align.Left  | Align.CenterV,
                    AxisMatch.None,
                    Stacking.Horizontal,
                    null,
                    null,
                    null
                ).WithStyle(
                    // Name label
                    ( ImageElement )new TextureLabel( first.leaderboardNameProperty.GetOrDefault2( null, first ), name, iconSize * labelScale, false ),
                    null,
                    spacing / 2f,
                    null,
                    null,
                    null,
                    null,
                    Align.Left | Align.CenterV,
                    AxisMatch.None
                ).WithStyle(
                    // Connection status
                    ( RichText )new ConnectionStatusNode( groupId ),
                    null,
                    new Vector4( 0f, 0f, 0f, 0f ),
                    null,
                    null,
                    null,
                    null,
                    Align.Left | Align.Down,
                    AxisMatch.None,
                    null,
                    labelScale
                ).WithStyle(
                    crown,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null
                );
            }

            // Username
            name = first.GetDisplayName();
            // An empty display name is shown as "-".
            if ( name == string.Empty )
            {
                name = "-";
            }

            // The same chain of elements as the branch above: icons, name label, status, crown.
            return ( StackPanel )builder.WithStyle(
                // Player icons
                ( StackPanel )NodeBuilder.Create().WithChildren( row.Select<Worker, LayoutElement>( CreateWorkerIcon ) ),
                null,
                spacing / 2f,
                null,
                null,
                null,
                null,
                Align.Left  | Align.CenterV,
                AxisMatch.None,
                Stacking.Horizontal,
                null,
                null,
                null
            ).WithStyle(
                // Name label
                ( ImageElement )new TextureLabel( first.leaderboardNameProperty.GetOrDefault2( null, first ), name, iconSize * labelScale, false ),
                null,
                spacing / 2f,
                null,
                null,
                null,
                null,
                Align.Left | Align.CenterV,
                AxisMatch.None
            ).WithStyle(
                // Connection status
                ( RichText )new ConnectionStatusNode( groupId ),
                null,
                new Vector4( 0f, 0f, 0f, 0f ),
                null,
                null,
                null,
                null,
                Align.Left | Align.Down,
                AxisMatch.None,
                null,
                labelScale
            ).WithStyle(
                crown,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null
            );
        } // BuildRow

        /// <summary>
        /// Static because it uses only the worker's body sprite.
        /// </summary>
        private static LayoutElement CreateWorkerIcon( Worker worker )
        {
            // Same size as iconSize in BuildRow, so the icons match the crown.
            float iconSize = 0.03f;
            // The right padding (Z) of 0.005 separates adjacent icons.
            ScalableNode icon = new ScalableNode( worker.GetBodySprite(), iconSize );
            icon.Padding.Z = 0.005f;

            return icon;
        } // CreateWorkerIcon

        /// <summary>
        /// Workers without a display name are dropped. The rest are grouped by group id, and all
        /// ungrouped workers share key -1 and therefore one row. Each group becomes a row through
        /// BuildGroupRow.
        /// </summary>
        public StackPanel BuildNameplates( List<Worker> players )
        {
            // Player list
            IEnumerable<LayoutElement> rows = players.Where( ( Worker worker ) => 
            { 
                return !string.IsNullOrEmpty( worker.GetDisplayName() );     // Must have username
            }).GroupBy( 
                ( Worker worker ) => worker.GroupId.GetOrDefault2( -1, worker ) // Group by team
            ).Select<IGrouping<int, Worker>, LayoutElement>( 
                BuildGroupRow                                               // Convert group to display unit
            );

            // The padding offsets are pixel settings divided by viewport height, which matches the
            // height-as-unit layout. For example, 108 px on a 1080-pixel viewport adds 0.1, making
            // Z 0.115.
            Vector4 padding = new Vector4( 0f, 0f, 0.015f, 0.015f );
            
            // Screen space display offset
            int offsetX = GameContext.GetCurrent().GetSettings().GetInt( "PlayerOffsetX", 0 );
            int offsetY = GameContext.GetCurrent().GetSettings().GetInt( "PlayerOffsetY", 0 );
            padding.Z += ( float )offsetX / ( float )GameContext.GetCurrent().GetViewManager().ViewportHeight;
            padding.W += ( float )offsetY / ( float )GameContext.GetCurrent().GetViewManager().ViewportHeight;

            return ( StackPanel )NodeBuilder.CreateStyled(
                new Vector4( 0.01f, 0.01f, 0.01f, 0.005f ),  // Margin
                padding,                                     // Padding
                MenuFactory2.OverlayColor,
                null,
                null,
                null,
                null,
                null,
                null,
                null
            ).WithChildren( rows );
        } // BuildNameplates

        /// <summary>
        /// Passes the group's key, read again from its first worker, together with the group's
        /// workers to BuildRow.
        /// </summary>
        private LayoutElement BuildGroupRow( IGrouping<int, Worker> group )
        {
            return BuildRow( group.First().GroupId.GetOrDefault2( -1, group.First() ), group );
        } // BuildGroupRow
    } // NameplateHud
} // Interop2
