// Stand-in for the game's API (TaleWorlds.ObjectSystem): the registry of the world's objects. The All
// lists of the campaign types read it, so a new world starts from a new manager.
using System.Collections.Generic;
using System.Linq;

namespace TaleWorlds.ObjectSystem
{
	public abstract class MBObjectBase
	{
		public string StringId { get; set; }
	}

	public class MBObjectManager
	{
		private readonly List<MBObjectBase> objects = new List<MBObjectBase>();

		public static MBObjectManager Instance { get; private set; } = new MBObjectManager();

		public static void Init()
		{
			Instance = new MBObjectManager();
		}

		public T RegisterObject<T>(T mbObject) where T : MBObjectBase
		{
			this.objects.Add(mbObject);
			return mbObject;
		}

		public List<T> GetObjectTypeList<T>() where T : MBObjectBase
		{
			return this.objects.OfType<T>().ToList();
		}

		public T GetObject<T>(string id) where T : MBObjectBase
		{
			return this.objects.OfType<T>().FirstOrDefault(x => x.StringId == id);
		}
	}
}
