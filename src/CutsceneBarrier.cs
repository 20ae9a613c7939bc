/// <summary>
/// Barrier that is visible from Start, for use during cutscenes.
/// </summary>
public class CutsceneBarrier : CombatBarrier
{
    protected override void Start()
    {
        base.Start();
        // Shown at once; the Update call below then positions it.
        ShowBarrier();

        //make sure it's in a good position before we render it
        Update();
    }
}
