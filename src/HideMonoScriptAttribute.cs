/// <summary>
/// Hides the script field at the top of a component's Inspector.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Class)]
public class HideMonoScriptAttribute : System.Attribute
{
}
