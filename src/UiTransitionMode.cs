/// <summary>
/// Five transition styles valued 0 to 4, with ModalPop first as the default.
/// </summary>
public enum UiTransitionMode
{
	ModalPop,
	ModalSlideUp,
	PanelSlide,
	FadeOnly,
	OverlayFade
}
