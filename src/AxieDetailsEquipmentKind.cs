/// <summary>
/// Three equipment kinds valued 0 to 2, with Primal as the zero default.
/// </summary>
public enum AxieDetailsEquipmentKind
{
	Primal,
	ManaCore,
	MetaCrystal
}
