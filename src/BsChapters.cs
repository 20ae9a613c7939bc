/// <summary>
/// The story chapters of episode one, in play order. The value is the chapter index: it indexes
/// the per-chapter save arrays and BsGame.ChapterSceneNames, and the name is the key of a
/// chapter's scene list.
/// None sits below the first chapter ("chapter > None" means a real chapter), and Count is the
/// "no chapter / any chapter" marker that triggers, markers and menus test for.
/// </summary>
public enum BsChapters
{
	None = -1,

	EP1_CP1 = 0,
	EP1_CP2,
	EP1_CP3,
	EP1_CP4,
	EP1_CP5,
	EP1_CP6,

	Count,

	/// <summary>Where a new save starts.</summary>
	FirstChapter = EP1_CP1,
}
