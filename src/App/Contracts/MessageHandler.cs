/*
 * An internal subclass of ComponentSlot bound to Worker, with no members of its own.
 */
using Gameplay;
using Scripting;

namespace App.Contracts
{
	internal class MessageHandler : ComponentSlot<Worker>
	{
	}
}
