/*
 * Gives each closed type T one shared implementation, created by SharedSsmsObjectFactory on first
 * access and reused afterwards.
 */
namespace ZalriLio.SharedSSMS.Util
{
	public class VersionSpecificClass<T>
		where T : class
	{
		private static T s_Implementation = null;
		private static readonly object s_CreateLock = new object();

		protected static T Implementation
		{
			get
			{
				// The lock stops concurrent first accesses from creating two instances; a null
				// result is retried on the next access.
				lock (s_CreateLock)
				{
					if (s_Implementation == null)
					{
						s_Implementation = SharedSsmsObjectFactory.Instance.Create<T>();
					}
					return s_Implementation;
				}
			}
		}
	}
}
