// Stands in for the NGUI plug-in's UISprite (an atlas sprite); only its widget state is used.
public class UISprite : UIWidget
{
}
