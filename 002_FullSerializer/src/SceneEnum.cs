/// <summary>
/// Scene names passed to SceneLoader.LoadScene.
/// </summary>
public static class SceneEnum
{
	public const string LoginScreen_Portrait = "LoginScreen_Portrait";
}
