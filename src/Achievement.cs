/// <summary>
/// The game's achievements, in the order AchievementUtil gives them social IDs.
/// </summary>
public enum Achievement
{
	BasicsIntro,
	Beat10Levels,
	Beat20Levels,
	Beat30Levels,
	Beat40Levels,
	Beat50Levels,
	Beat60Levels,
	Beat70Levels,
	MasterLevels,
	UnderPar,
	ThreeUnderPar,
	Beat5LevelsAtUnderPar,
	Beat15LevelsAtUnderPar,
	Beat25LevelsAtUnderPar,
	Beat35LevelsAtUnderPar,
	Use50Pins,
	Nudge75Blocks,
	Remove25Blocks,
}
