/// <summary>
/// Adds no members of its own, so it behaves as UIPopup.
/// </summary>
public class MessageBox : UIPopup {
}
