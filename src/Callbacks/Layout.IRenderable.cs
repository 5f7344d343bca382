namespace Layout
{
    public interface IRenderable : Scripting.IUpdatable
    {
        void Draw(Effects.Blueprint target, float delta);
    }
}
