/*
 * A networked chat line that syncs its text and owning ChatBox through two senders created in
 * Initialize, which Serialize pushes along with the slot. On the first Resize that finds an owner
 * and non-empty text, it adds itself to that owner's list once.
 */
using Callbacks;
using Layout;
using Profiles;
using Scripting;
using Statistics;

namespace Entities
{
	public sealed class ChatMessage : Context, IScalable, IUpdatable
	{
		public string Text;

		private ChatBox owner;

		private bool addedToOwner;

		private Sender textSender;

		private Sender ownerSender;

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(textSender, ownerSender, (Sender)Slot);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public int Scale()
		{
			return 0;
		}

		public override void Initialize()
		{
			base.Initialize();
			textSender = LqFactory.Create<string>(Priority.Medium, (Context context) => (context as ChatMessage).Text, delegate(Context context, string value)
			{
				(context as ChatMessage).Text = value;
			});
			// The owner is sent as an id and resolved back to a ChatBox through FindById on
			// receipt.
			ownerSender = NetSerializers.CreateSender<ChatBox>(Priority.Medium, (Context context) => (context as ChatMessage).owner, delegate(Context context, ChatBox value)
			{
				(context as ChatMessage).owner = value;
			}, (int id) => FindById(id));
		}

		public ChatMessage(ChatBox sreport, string text)
			: base(Switch.On)
		{
			Text = text;
			owner = sreport;
		}

		public void Resize(UpdateContext context)
		{
			// The flag keeps repeated Resize calls from adding the message twice; the add waits
			// while the owner is still null.
			if (!addedToOwner && owner != null && Text != string.Empty)
			{
				owner.AddMessage(this);
				addedToOwner = true;
			}
		}
	}
}
