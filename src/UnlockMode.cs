/// <summary>
/// How a store entry is unlocked: bought through billing, or shared on a social network, or by a
/// newsletter subscription.
/// </summary>
public enum UnlockMode
{
	Buy = 0,
	Facebook,
	Twitter,
	Subscribe
}
