// Missing game code: the inbox (Main_Inbox_Dialog) and its mail rows.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ZJson;

/// <summary>Lists the mails (a row each from itemTemplate); claim-all sends MailConsume for all of them.</summary>
public class ZMainInboxDialog : ZGameDialogBase
{
	public ZMailItem itemTemplate;
	public GameObject emptyHint;
	public Button btnClaimAll;
	public Button btnClose;

	/// <summary>
	/// This is the mail logic's own list, not a copy, so Refresh always reads its current contents.
	/// </summary>
	List<Mail> _mails;
	readonly List<ZMailItem> _items = new List<ZMailItem>();

	void Awake()
	{
		btnClaimAll.onClick.AddListener(ClaimAll);
		btnClose.onClick.AddListener(OnClose);
	}

	/// <summary>The list is the mail logic's own; the rows are built from the current MailCount and follow its changes.</summary>
	public void Init(List<Mail> mails)
	{
		_mails = mails;
		// Init builds no rows itself; rows appear when a MailCount event arrives and are rebuilt
		// on each later one.
		GetEventComp().Listen<GameEvents.MailCount>(evt => Refresh());
	}

	void Refresh()
	{
		foreach (var item in _items)
		{
			// Destroy takes effect only at the end of the frame, so the old rows are hidden first
			// so they are not seen beside the new ones.
			item.gameObject.SetActive(false);
			Destroy(item.gameObject);
		}
		_items.Clear();
		foreach (var mail in _mails)
		{
			// Copies go under the template's parent, and the template itself is left in place.
			var item = Instantiate(itemTemplate, itemTemplate.transform.parent);
			item.gameObject.SetActive(true);
			item.Init(mail);
			_items.Add(item);
		}
		// With no mails, the empty hint shows and claim-all is hidden.
		emptyHint.SetActive(_mails.Count == 0);
		btnClaimAll.gameObject.SetActive(_mails.Count > 0);
	}

	void ClaimAll()
	{
		var ids = new List<string>();
		foreach (var mail in _mails)
		{
			ids.Add(mail.id);
		}
		// Nothing is sent when there are no mails.
		if (ids.Count > 0)
		{
			GetEventComp().Send(GameEvents.MailConsume.Create(ids));
		}
	}
}

/// <summary>One mail: title, sender, rewards; open sends MailRead and shows the message, claim MailConsumeOne.</summary>
public class ZMailItem : ZComponentBase
{
	public Text txtTitle;
	public Text txtFrom;
	public Text txtMessage;
	public GameObject unreadDot;
	public ZMainDailyQuestRewardItem rewardTemplate;
	public Button btnOpen;
	public Button btnClaim;

	Mail _mail;

	void Awake()
	{
		btnOpen.onClick.AddListener(Open);
		btnClaim.onClick.AddListener(Claim);
	}

	public void Init(Mail mail)
	{
		_mail = mail;
		var content = mail.content;
		txtTitle.text = Title(content);
		// The sender shows its name, or its id when the name is empty, and nothing when there is
		// no sender.
		txtFrom.text = content.from == null ? string.Empty : (string.IsNullOrEmpty(content.from.name) ? content.from.id : content.from.name);
		txtMessage.text = content.message ?? string.Empty;
		txtMessage.gameObject.SetActive(false);
		// The unread dot follows the read ids in the saved mail data.
		unreadDot.SetActive(!Singleton<ZGameRuntime>.Instance.userData.userMailData.IsReadId(mail.id));
		rewardTemplate.gameObject.SetActive(false);
		if (content.data != null && content.data.rewards != null)
		{
			foreach (var reward in content.data.rewards)
			{
				var cfg = ZTableManager.Instance.GetItemByID(reward.itemId);
				if (cfg == null)
				{
					// Rewards whose item id is not in the item table get no row.
					continue;
				}
				var item = Instantiate(rewardTemplate, rewardTemplate.transform.parent);
				item.gameObject.SetActive(true);
				item.Init(cfg, reward.itemCount);
			}
		}
	}

	/// <summary>title_id translated with the values of title_params.p.</summary>
	static string Title(MailContent content)
	{
		var loc = Singleton<ZLocalizationManager>.Instance;
		var p = content.title_params != null ? content.title_params.GetField("p") : null;
		if (p == null || !p.IsArray || p.Count == 0)
		{
			return loc.Translate(content.title_id);
		}
		var args = new object[p.Count];
		for (int i = 0; i < p.Count; ++i)
		{
			// Each value's JSON text is trimmed of quotes; for example, p = ["x", 3] gives the
			// arguments "x" and "3".
			args[i] = p[i].ToString().Trim('"');
		}
		return loc.Translate(content.title_id, args);
	}

	void Open()
	{
		txtMessage.gameObject.SetActive(true);
		// The message and the dot change here at once, without waiting for the MailRead event to
		// be handled.
		unreadDot.SetActive(false);
		GetEventComp().Send(GameEvents.MailRead.Create(new List<string> { _mail.id }));
	}

	void Claim()
	{
		// Only the mail id is sent; the row is refreshed when the list is rebuilt.
		GetEventComp().Send(GameEvents.MailConsumeOne.Create(_mail.id));
	}
}
