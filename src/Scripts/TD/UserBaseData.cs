/*
 * An empty class in this namespace; it holds no data and no behaviour.
 */
namespace com.galtetro.login
{
	public class UserBaseData
	{
	}
}
