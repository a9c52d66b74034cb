/*
 * Keeps the player's mailbox in _mails and mirrors it to a per-user cache file. registerEvents
 * wires everything: login loads the cache and then fetches from the server, the reply is merged
 * in, and claiming mails removes them, pays their rewards and records their ids as consumed. Every
 * change runs MailsChanged, which saves the cache, pushes the new MailCount and refreshes the menu
 * button's unread dot. Send events stamp the sender on the content and post it to the server
 * without touching _mails.
 */
using LitJson;
using System;
using System.Collections.Generic;
using System.IO;
using ZJson;

public class ZMailLogic : ZLogicBase
{
    protected override void registerEvents()
    {
        ZGameEventComponent ec = GetEventComp();

        // The mail button is made visible as soon as these handlers register.
        ZMenuButtonManager.Instance.SetVisible(ZMenuButtonManager.MenuButtonId.MAIL, true);

        ec.Listen<GameEvents.MailFetchFromServer>(evt =>
        {
            FetchMailFromServer();
        });

        ec.Listen<GameEvents.LoginFinished>(evt =>
        {
            LoadCacheMail();
            FetchMailFromServer();
        });

        // Back on the home screen the mailbox is refreshed only while online.
        ec.Listen<GameEvents.GameToHome>(evt =>
        {
            if (!Singleton<ZGameRuntime>.Instance.isOffline)
            {
                FetchMailFromServer();
            }
        });


        ec.Listen<GameEvents.MailShowDialog>(evt =>
        {
            // The dialog opens with the mails already held; the fetch that follows can add more
            // through MailsChanged.
            ZMainInboxDialog dialog = Singleton<ZUIManager>.Instance.PushDialog("Main_Inbox_Dialog") as ZMainInboxDialog;
            dialog.Init(_mails);

            // 从服务器拉取后更新
            FetchMailFromServer();
        });

        ec.Listen<GameEvents.MailRead>(evt =>
        {
            // 标记为已读
            Singleton<ZGameRuntime>.Instance.userData.userMailData.AddReadIds(evt.ids);
            // The unread dot is recomputed from the updated read ids.
            ZMenuButtonManager.Instance.SetNotify(ZMenuButtonManager.MenuButtonId.MAIL, HasUnreadMail());
            evt.ids = null;
        });

        // Shared by the send handlers; sender name and picture are copied only when it is set.
        ZSocial.UserInfo socialInfo = null;


        ec.Listen<GameEvents.MailSend>(evt =>
        {
            string self = Singleton<ZGameRuntime>.Instance.userData.GetUserId();

            // 创建邮件内容
            MailContent mail_content = evt.mailContent;
            mail_content.from = new MailFromData();
            mail_content.from.id = self;
            if (socialInfo != null)
            {
                mail_content.from.name = socialInfo.name;
                mail_content.from.img = socialInfo.picture;
            }
            // Only this one of the two MailSend handlers posts, so a send posts once.
            PostMail(mail_content, new List<string> { evt.to });
        });
  

  
        // Same stamping as MailSend, but one request carries the whole recipient list.
        ec.Listen<GameEvents.MailSendMultiple>(evt =>
        {
            string self = Singleton<ZGameRuntime>.Instance.userData.GetUserId();

            // 创建邮件内容
            MailContent mail_content = evt.mailContent;
            mail_content.from = new MailFromData();
            mail_content.from.id = self;
            if (socialInfo != null)
            {
                mail_content.from.name = socialInfo.name;
                mail_content.from.img = socialInfo.picture;
            }
            PostMail(mail_content, evt.to);
        });


        ec.Listen<GameEvents.MailSend>(evt =>
        {
            string self = Singleton<ZGameRuntime>.Instance.userData.GetUserId();

            //创建邮件内容
            MailContent mail_content = evt.mailContent;
            mail_content.from = new MailFromData();
            mail_content.from.id = self;
            if (socialInfo != null)
            {
                mail_content.from.name = socialInfo.name;
                mail_content.from.img = socialInfo.picture;
            }
        });

        // Energy gifts are built here and resent as MailSendMultiple, so that handler stamps the
        // sender and posts them to every recipient.
        ec.Listen<GameEvents.MailSendEnergy>(evt =>
        {
            // 送体力
            var mailContent = new MailContent
            {
                type = "friend_energy",
                data = new MailData
                {
                    rewards = new List<MailDataReward>
                    {
                        new MailDataReward
                        {
                            itemId = 3,
                            itemCount = 1
                        }
                    }
                }
            };
            ec.Send(GameEvents.MailSendMultiple.Create(mailContent, evt.to));
        });

        // 领取邮件的奖励
        ec.Listen<GameEvents.MailConsumeOne>(evt =>
        {
            // Wraps the single id so both consume events go through ConsumeMails.
            List<string> ids = new List<string>();
            ids.Add(evt.id);
            ConsumeMails(ids);
        });

        ec.Listen<GameEvents.MailConsume>(evt =>
        {
            ConsumeMails(evt.ids);
        });

        // 邮件数量，用于更新icon的显示
        ec.DefineProperty<GameEvents.MailCount>(() =>
        {
            // Read when the property is notified; LoadCacheMail and MailsChanged notify after
            // _mails changes, so listeners such as the count badge see the new total.
            return GameEvents.MailCount.Create(_mails.Count);
        });

        ec.Listen<GameEvents.NormalDayRefresh>(evt =>
        {
            // A daily refresh only updates the stored date; the mailbox is not refetched.
            Singleton<ZGameRuntime>.Instance.userData.userMailData.UpdateDate();
        });
    }

    // 暂存邮件路径
    private string GetCacheFileName()
    {
        // Built once and kept, so the path stays tied to the UUID at first use: persistentDataPath
        // + "/mail" + UUID.
        if (_mailFileName == null)
        {
            _mailFileName = UnityEngine.Application.persistentDataPath + "/mail" + ZUserData.UUID;
        }
        return _mailFileName;
    }

    // 暂存邮件
    private void SaveCachedMail()
    {
        // Writes {"mails":[...]} in the same shape AddMails reads back.
        JSONObject obj = new JSONObject(JSONObject.Type.OBJECT);
        JSONObject data = new JSONObject(JSONObject.Type.ARRAY);
        obj.SetField("mails", data);

        foreach (var mail in _mails)
        {
            data.Add(mail.WriteJson());
        }

        UnityEngine.Debug.LogFormat("mail data save local: {0}", obj.ToString());

        ZFileUtil.WriteString(GetCacheFileName(), obj.ToString());
    }

    private void MailsChanged()
    {
        // Saving first means the cache already matches _mails when listeners react.
        SaveCachedMail();

        GetEventComp().NotifyProperty<GameEvents.MailCount>();

        ZMenuButtonManager.Instance.SetNotify(ZMenuButtonManager.MenuButtonId.MAIL, HasUnreadMail());
    }

    // 读取缓存
    private void LoadCacheMail()
    {
        // Clearing first makes the cache the only source until the fetch after login adds server
        // mails.
        _mails.Clear();

        string data = ZFileUtil.ReadString(GetCacheFileName());
        UnityEngine.Debug.LogFormat("mail data load local: {0}", data);
        AddMails(data);

        GetEventComp().NotifyProperty<GameEvents.MailCount>();
        ZMenuButtonManager.Instance.SetNotify(ZMenuButtonManager.MenuButtonId.MAIL, HasUnreadMail());
    }

    /// <summary>
    /// Adds the mails of a {"mails":[..]} text (the cache or the server's reply) that are neither held
    /// nor consumed.
    /// </summary>
    private void AddMails(string data)
    {
        var mailData = Singleton<ZGameRuntime>.Instance.userData.userMailData;
        // Empty text, malformed JSON or a missing mails array adds nothing; within one text a
        // repeated id keeps only its first mail.
        if (!string.IsNullOrEmpty(data))
        {
            JSONObject obj = JSONObject.Create(data);
            if (obj != null && obj.IsObject)
            {
                JSONObject mails = obj.GetField("mails");
                if (mails != null && mails.IsArray)
                {
                    for (int i = 0; i < mails.Count; ++i)
                    {
                        var m = new Mail();
                        m.ReadJson(mails[i]);
                        // Mails already claimed are dropped, so a stale cache or the server cannot
                        // give their rewards twice.
                        if (!mailData.IsConsumedId(m.id) && GetMailById(m.id) == null)
                        {
                            _mails.Add(m);
                        }
                    }
                }
            }
        }
    }

    private void CreateDebugMails()
    {
        // Fills _mails with ten local mails, ids "0" to "9", each of random friend or system type
        // with three rewards whose counts rise with the index (mail 4 gives 104, 204 and 304),
        // then saves them to the cache.
        for (int i = 0; i < 10; ++i)
        {
            MailContent mailContent = new MailContent();
            mailContent.title_id = "title {0}";
            JSONObject p = JSONObject.Create(JSONObject.Type.ARRAY);
            p.Add(i);
            mailContent.title_params = new JSONObject(JSONObject.Type.OBJECT);
            mailContent.title_params.SetField("p", p);
            mailContent.type = (ZRandom.NextDouble() <= 0.5) ? "friend" : "system";
            mailContent.message = "message_" + i;
            mailContent.data = new MailData();
            mailContent.data.rewards = new List<MailDataReward>();
            mailContent.data.rewards.Add(new MailDataReward
            {
                itemId = 1, itemCount = 100 + i,
            });
            mailContent.data.rewards.Add(new MailDataReward
            {
                itemId = 2, itemCount = 200 + i,
            });
            mailContent.data.rewards.Add(new MailDataReward
            {
                itemId = 3, itemCount = 300 + i,
            });

            Mail mail = new Mail();
            mail.id = i.ToString();
            mail.content = mailContent;
            mail.createdTime = ZTimeUtils.LocalTimeToTimeStamp(DateTime.Now);
            _mails.Add(mail);
        }

        SaveCachedMail();
    }

    private void FetchMailFromServer()
    {
        // _isLoading stops overlapping fetches until the server's reply comes.
        if (_isLoading)
        {
            return;
        }

        _isLoading = true;
        JSONObject request = new JSONObject(JSONObject.Type.OBJECT);
        request.SetField("uid", Singleton<ZGameRuntime>.Instance.userData.GetUserId());
        this.HttpPost(ZGameConfig.MainServer + "mail/fetch", request.ToString(), (code, text) =>
        {
            // Any reply other than 200 only clears the flag, leaving _mails and the cache
            // unchanged.
            _isLoading = false;
            if (code == 200)
            {
                // Merged, not replaced: mails already held or consumed are skipped by AddMails.
                AddMails(text);
                MailsChanged();
            }
        });
    }

    // Posts the mail to the server for its recipients
    private void PostMail(MailContent content, List<string> to)
    {
        JSONObject request = new JSONObject(JSONObject.Type.OBJECT);
        JSONObject ids = new JSONObject(JSONObject.Type.ARRAY);
        to.ForEach(ids.Add);
        request.SetField("to", ids);
        request.SetField("content", content.WriteJson());
        // The reply is only logged; sending never changes _mails or the cache.
        this.HttpPost(ZGameConfig.MainServer + "mail/send", request.ToString(), (code, text) => UnityEngine.Debug.LogFormat("mail send: {0} {1}", code, text));
    }

    // 是否有未读邮件
    private bool HasUnreadMail()
    {
        var mailData = Singleton<ZGameRuntime>.Instance.userData.userMailData;
        // An empty mailbox counts as fully read, so the dot goes off.
        foreach (var mail in _mails)
        {
            if (!mailData.IsReadId(mail.id))
            {
                return true;
            }
        }
        return false;
    }

    // 根据邮件id获得邮件
    private Mail GetMailById(string id)
    {
        // Linear search by id; returns the first match or null.
        for (int i = 0; i < _mails.Count; ++i)
        { 
            if (_mails[i].id == id)
            {
                return _mails[i];
            }
        }
        return null;
    }

    // 批量领取邮件
    private void ConsumeMails(List<string> ids)
    {
        List<Mail> mails = new List<Mail>();
        // Unknown ids are skipped; if none are held, nothing is paid or recorded.
        for (int i = 0; i < ids.Count; i++)
        {
            Mail m = GetMailById(ids[i]);
            if (m != null)
            {
                mails.Add(m);
            }
        }
        if (mails.Count == 0)
        {
            return;
        }

        // Rewards are totalled per item id across all claimed mails, so two mails each giving item
        // 1 x 100 send one animation for 200.
        Dictionary<int, int> rewards = new Dictionary<int, int>();
        foreach (var mail in mails)
        {
            _mails.Remove(mail);
            List<MailDataReward> list = mail.content.data.rewards;
            for (int i = 0; i < list.Count; i++)
            {
                MailDataReward item = list[i];
                int count;
                if (rewards.TryGetValue(item.itemId, out count))
                {
                    rewards[item.itemId] = count + item.itemCount;
                }
                else
                {
                    rewards[item.itemId] = item.itemCount;
                }
            }
        }

        // 添加物品的飘动画效果
        ZGameEventComponent ec = GetEventComp();
        foreach (var v in rewards)
        {
            ec.Send(GameEvents.UserAddItemWithAnim.Create(v.Key, v.Value, "mail"));
        }

        var mailData = Singleton<ZGameRuntime>.Instance.userData.userMailData;
        // Records every requested id, including any not held, so AddMails drops these mails if the
        // cache or server returns them.
        mailData.AddConsumeIds(ids);

        MailsChanged();
    }


    private bool _isLoading;
    private List<Mail> _mails = new List<Mail>();
    private string _mailFileName;
}
