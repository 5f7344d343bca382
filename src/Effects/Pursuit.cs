/*
 * An effect that calls Frighten on a worker with a stored range once per wake and then sleeps.
 * Ghost adds one with a range of 20 when it starts pursuing. The worker replicates by id and the
 * range as a plain float.
 */
using Callbacks;
using Gameplay;
using Layout;
using Profiles;
using Scripting;
using Statistics;

namespace Effects
{
  public class Pursuit : Context, IScalable, IUpdatable, IDrawable
  {
    private Sender targetSender;

    private Sender rangeSender;

    private Worker target;

    private float range;

    public override void Serialize(ref LqBuffer q)
    {
      q.PushAll(targetSender, rangeSender, (Sender)Slot);
    }

    public override void Initialize()
    {
      base.Initialize();
      targetSender = NetSerializers.CreateSender<Worker>(Priority.High, (ValueFactory<Worker>)((Context q) => ((Pursuit)q).target), (ItemHandler<Worker>)((Context q, Worker r) => ((Pursuit)q).target = r), base.FindById);
      rangeSender = LqFactory.Create<float>(Priority.High, (ValueFactory<float>)((Context q) => ((Pursuit)q).range), (ItemHandler<float>)((Context q, float r) => ((Pursuit)q).range = r));
    }

    public Pursuit(Worker q, float r)
      : base(Switch.On)
    {
      target = q;
      range = r;
    }

    public void Resize(UpdateContext q)
    {
      // A null or uninitialized target is skipped, and the effect still sleeps below, so the call
      // is not retried until it is woken again.
      if (target != null && ((Context)target).IsInitialized)
      {
        target.Frighten(range);
      }
      SetAwake(false);
    }

    public int Scale()
    {
      return 10;
    }
  }
}
