// Missing game code: the counters that flying resources land on, and their labels showing the save's values.
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A fly target of one item type. A label (if any) shows the save's value and refreshes on
/// UserResSyncAnim for its type and when an icon lands.
/// </summary>
public abstract class ZUserResourceTarget : ZComponentBase
{
	public bool isTarget = true;
	public Vector3 targetScale = Vector3.one;
	public Text valueLabel;

	protected abstract ZUserData.ItemType ItemType { get; }

	/// <summary>The value the label shows, read from the save.</summary>
	protected virtual long CurrentValue()
	{
		return 0;
	}

	protected virtual void Start()
	{
		GetEventComp().Listen<GameEvents.UserResSyncAnim>(evt =>
		{
			if (evt.itemType == ItemType)
			{
				Refresh();
			}
		});
		Refresh();
	}

	public GameObject GetFlyTarget()
	{
		return gameObject;
	}

	public virtual void PlayAddEffect(Vector3 position)
	{
		PlayAnimation("fx_add", null);
		Refresh();
	}

	public virtual void Refresh()
	{
		if (valueLabel != null && UserData != null)
		{
			valueLabel.text = CurrentValue().ToString();
		}
	}

	/// <summary>The save, or null before the game has one.</summary>
	protected static ZUserData UserData
	{
		get
		{
			var runtime = FindObjectOfType<ZGameRuntime>();
			return runtime != null ? runtime.userData : null;
		}
	}
}

public class ZUserCoinLabel : ZUserResourceTarget
{
	protected override ZUserData.ItemType ItemType { get { return ZUserData.ItemType.COIN; } }

	protected override long CurrentValue()
	{
		return UserData.GetCoins();
	}
}

public class ZUserGemLabel : ZUserResourceTarget
{
	protected override ZUserData.ItemType ItemType { get { return ZUserData.ItemType.GEM; } }

	protected override long CurrentValue()
	{
		return UserData.GetGems();
	}
}

/// <summary>Energy counter; with unlimited energy the unlimited mark shows instead of the number.</summary>
public class ZUserEnergyComp : ZUserResourceTarget
{
	public GameObject unlimitedMark;

	protected override ZUserData.ItemType ItemType { get { return ZUserData.ItemType.ENERGY; } }

	protected override void Start()
	{
		base.Start();
		GetEventComp().Listen<GameEvents.UserResSyncAnim>(evt =>
		{
			if (evt.itemType == ZUserData.ItemType.UNLIMITED_ENERGY)
			{
				Refresh();
			}
		});
	}

	protected override long CurrentValue()
	{
		return UserData.energyData.energy;
	}

	public override void Refresh()
	{
		base.Refresh();
		if (UserData != null)
		{
			bool unlimited = UserData.energyData.hasUnlimitedEnergy;
			unlimitedMark.SetActive(unlimited);
			valueLabel.gameObject.SetActive(!unlimited);
		}
	}
}

/// <summary>The current room's beauty; also shows the change a previewed style would make, until the beauty changes.</summary>
public class ZBeautyValueComp : ZUserResourceTarget
{
	public Text previewLabel;

	protected override ZUserData.ItemType ItemType { get { return ZUserData.ItemType.BEAUTY; } }

	protected override void Start()
	{
		base.Start();
		var ec = GetEventComp();
		ec.Listen<UserDataProps.Beauty>(evt =>
		{
			Refresh();
			previewLabel.gameObject.SetActive(false);
		});
		ec.Listen<GameEvents.BeautyChangedDueToFurnitureGroupSelection>(evt =>
		{
			previewLabel.gameObject.SetActive(evt.beautyDelta != 0);
			previewLabel.text = (evt.beautyDelta > 0 ? "+" : string.Empty) + evt.beautyDelta;
		});
	}

	protected override long CurrentValue()
	{
		var room = UserData.ownedHouses.currentHouse.currentRoom;
		return room != null ? room.beautyValue : 0;
	}
}

public class ZBoosterTarget : ZUserResourceTarget
{
	protected override ZUserData.ItemType ItemType { get { return ZUserData.ItemType.BOOSTER; } }
}

public class ZFurnitureTarget : ZUserResourceTarget
{
	protected override ZUserData.ItemType ItemType { get { return ZUserData.ItemType.FURNITURE; } }
}
