// Stands in for the NGUI plug-in's UIScrollBar: a progress bar whose value is the scroll
// position.
public class UIScrollBar : UIProgressBar
{
}
