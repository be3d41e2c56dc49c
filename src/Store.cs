/// <summary>
/// Four stores; Mgamesbtn.Store picks which one's link GoToShop opens.
/// </summary>
public enum Store {
	GooglePlay, Amazon, Itunes, Windows
}
