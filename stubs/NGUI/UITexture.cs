// Stands in for the NGUI plug-in's UITexture; only its widget state is used.
public class UITexture : UIWidget
{
}
