/*
 * Drives the download and unloading of per-room asset bundles by answering game events. The
 * listeners registered in registerEvents check network reachability before starting a room
 * download the player asked for. They also find an existing running or waiting task for a room,
 * build a silent background queue once user data arrives from the server, report whether a room
 * bundle is ready, and unload the previous room's bundle when the shown room changes. IsDownload
 * and IsAssetBundle combine the bundle description, the version cache and the loaded base bundle
 * into "needs download" and "ready" answers, and IsExistTask keeps the background queue from
 * duplicating pool tasks. lastFilterId is the only state kept between events.
 */
using UnityEngine;
using System;
using DG.Tweening;
using System.Collections.Generic;

public class ZRoomChapterLogic : ZLogicBase
{
    /// <summary>
    /// Room id from the last ClearRoomCache event that was stored; -1 until the first such event,
    /// so the first room load never triggers an unload.
    /// </summary>
    private int lastFilterId = -1;

    protected override void registerEvents()
    {
        // 从服务器得到的配置加上 本地配置 得到 房间下载情况
        GetEventComp().Listen<GameEvents.DownloadRoom>(e =>
        {
            int taskId = e.taskId;
            ZTableRoom.Entry entry = e.entry;
            UnityEngine.Debug.Log("ZRoomChapterLogic DownloadRoom taskId:" + taskId + " roomId:" + entry.Id);

            // A taskId of -1 means the caller has no task for this room yet; any other value gets
            // the download-limited tip instead of a second download.
            if (taskId == -1)
            {
                // Offline, mobile data and local area network are handled separately; any other
                // reachability value does nothing.
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    GetEventComp().Send(GameEvents.PromptShowTip.Create(Singleton<ZLocalizationManager>.Instance.Translate("TID_CODE_OFFLINE_WARNING_TEXT")));
                }
                else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
                {
                    // On mobile data the player is asked first; only callback index 1, the button
                    // labelled yes below, leads to OnDownloadRoom, and any other index drops the
                    // request.
                    ZCommonMessageDialog dlg = ZCommonMessageDialog.Show(true, index =>
                    {
                        if (index == 1)
                        {
                            OnDownloadRoom(e);
                        }
                    });
                    dlg.titleBar.SetActive(false);
                    ZLocalizeLabel.SetText(dlg.messageLabel, "TID_CODE_DOWNLOAD_ROOM_CONFIRM");
                    ZLocalizeLabel.SetText(dlg.buttonLeftLabel, "TID_UI_NO");
                    ZLocalizeLabel.SetText(dlg.buttonRightLabel, "TID_UI_YES");                 
                }
                else if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
                {
                    // On a local area network the download starts without a prompt.
                    OnDownloadRoom(e);
                }
            }
            else
            {
                GetEventComp().Send(GameEvents.PromptShowTip.Create(Singleton<ZLocalizationManager>.Instance.Translate("TID_CODE_DOWNLOAD_ROOM_LIMITED")));
            }
        });

        // 初始化房间的下载状态
        GetEventComp().Listen<GameEvents.InitRoomDownloadState>(e =>
        {
            ZTableRoom.Entry entry = e.entry;
            Action<ZAssetBundleTask, bool> callBack = e.callBack;
            UnityEngine.Debug.Log("ZRoomChapterLogic InitRoomDownloadState roomId:" + entry.Id);

            // Only a room whose bundle still needs downloading is searched for in the task pool.
            ZAssetBundleDesc assetBundleDesc = Singleton<ZAssetBundleManager>.Instance.GetBundleDescForRoomEntrty(entry.Id);
            ZAssetBundleTask task = null;
            if(IsDownload(assetBundleDesc))
            {
                // 遍历Runnging状态的task任务列表
                var tasks = Singleton<ZAssetBundleManager>.Instance.AssetBundleTaskPool.GetWorkIngTaskList();
                // Running tasks are checked before waiting ones; the first task whose UserData is
                // a room entry with the same Id is taken, and task stays null if none matches.
                for (int i = 0; i < tasks.Count; i++)
                {
                    var _task = tasks[i];
                    if(_task.UserData != null && _task.UserData is ZTableRoom.Entry)
                    {
                        ZTableRoom.Entry room = _task.UserData as ZTableRoom.Entry;
                        if (room.Id == entry.Id)
                        {
                            task = _task;
                            break;
                        }
                    }
                }

                // 如果Running状态任务中没有改房间资源，就找Wait状态任务中有无改房间资源
                if(task == null) {
                    var waitTasks = Singleton<ZAssetBundleManager>.Instance.AssetBundleTaskPool.GetWaitTaskList();
                    foreach (var _task in waitTasks)
                    {
                        if (_task.UserData != null && _task.UserData is ZTableRoom.Entry)
                        {
                            ZTableRoom.Entry room = _task.UserData as ZTableRoom.Entry;
                            if (room.Id == entry.Id)
                            {
                                task = _task;
                                break;
                            }
                        }
                    }
                }
                // True tells the caller the room still needs downloading, even when task is null
                // because nothing is queued for it yet.
                callBack(task, true);
            }
            else
            {
                if(callBack != null) { 
                    // Reports no task and false when the description is null, the bundle is not
                    // remote, the version is cached or a loader already exists.
                    callBack(task, false);
                }
            }
        });


        GetEventComp().Listen<GameEvents.UserDataStableFromServer>(e =>
        {
            GetEventComp().Send(GameEvents.IsInMySweetHome.Create((isMy, ownedhouses) =>
            {
                // Once server data is stable, the background queue is built around the current
                // room of the player's owned houses.
                BackGroundDownLoadRoomBundle(ownedhouses.currentHouse.currentRoom.id);
            }));
        });          

        GetEventComp().Listen<GameEvents.CheckRoomIsLoad>(e =>
        {
            // Without OTA every room counts as loaded, so the callback gets true without asking
            // the bundle manager.
            if (!ZOTAConfig.useOTA)
            {
                if (e.callBack != null)
                {
                    e.callBack(true);
                }
                return;
            }
            UnityEngine.Debug.Log("CheckRoomIsLoad Asset roomId:" + e.roomId);
            ZAssetBundleDesc assetBundleDesc = Singleton<ZAssetBundleManager>.Instance.GetBundleDescForRoomEntrty(e.roomId);
            // Ready means the version is cached and the base bundle loader is present.
            bool isAssetBundle = IsAssetBundle(assetBundleDesc);
            if (e.callBack != null)
            {
                e.callBack(isAssetBundle);
            }
        });


        GetEventComp().Listen<GameEvents.ClearRoomCache>(e =>
        {
            int filterId = e.filterId;
            // lastFilterId == -1 第一次加载房间，不清缓存 
            if (lastFilterId != -1)
            {
                // Example: rooms 3 then 4 arrive; the second event clears room 3's bundle and
                // stores 4, while a repeated 4 does nothing.
                if (lastFilterId != filterId)
                {
                    UnityEngine.Debug.Log("ZRoomChapterLogic Asset ClearRoomCacahe curRoomId:" + filterId + " clearId:" +
                        lastFilterId);

                    // Passes the previous room id, not the new one, so the room about to be shown
                    // keeps its bundle.
                    Singleton<ZResourceManager>.Instance.LoadOrClearRoomBundle(lastFilterId);
                    Singleton<ZResourceManager>.Instance.UnloadUnusedAssets(true);

                    lastFilterId = filterId;
                }
            }
            else
            {
                lastFilterId = filterId;
            }
        });
    }

    // 从服务器得到的配置加上 本地配置 得到 后台静默下载执行
    public void BackGroundDownLoadRoomBundle(int roomId)
    {
        UnityEngine.Debug.Log("ZRoomChapterLogic BackGroundDownLoadRoomBundle roomId:" + roomId);
        // 当前连接的WIFI 进行后台静默下载
        if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
        {
            // Running and waiting tasks are merged into one list so IsExistTask can skip rooms
            // already queued in either state.
            var tasks = Singleton<ZAssetBundleManager>.Instance.AssetBundleTaskPool.GetWorkIngTaskList();
            var waitTasks = Singleton<ZAssetBundleManager>.Instance.AssetBundleTaskPool.GetWaitTaskList();

            List<ZAssetBundleTask> existTasks = new List<ZAssetBundleTask>();
            for (int i = 0; i < tasks.Count; i++)
            {
                existTasks.Add(tasks[i]);
            }

            foreach (var task in waitTasks)
            {
                existTasks.Add(task);
            }

            // Keyed by room entry; the current room and roomId + 1 are added before the table
            // scan, and the scan skips both ids so neither is added twice. Example: roomId 5 adds
            // rooms 5 and 6 first, then every other room that still needs downloading and has no
            // task.
            Dictionary<ZTableRoom.Entry, ZAssetBundleDesc> downLoadRoom = new Dictionary<ZTableRoom.Entry, ZAssetBundleDesc>();

            List<ZTableRoom.Entry> rooms = ZTableManager.Instance.GetRoom().entries;

            // 当前房间，优先下载
            var currentRoomDesc = Singleton<ZAssetBundleManager>.Instance.GetBundleDescForRoomEntrty(roomId);
            if (IsDownload(currentRoomDesc))
            {
                if (!IsExistTask(existTasks, roomId))
                {
                    downLoadRoom.Add(ZTableManager.Instance.GetRoomByID(roomId), currentRoomDesc);
                }
            }

            // 下一个房间，优先下载
            var nextRoomId = roomId + 1;  // 优先下载的房间
            var nextRoomDesc = Singleton<ZAssetBundleManager>.Instance.GetBundleDescForRoomEntrty(nextRoomId);
            if (IsDownload(nextRoomDesc))
            {
                if (!IsExistTask(existTasks, nextRoomId))
                {
                    downLoadRoom.Add(ZTableManager.Instance.GetRoomByID(nextRoomId), nextRoomDesc);
                }
            }


            // 其它房间生成后台静默下载列表
            for (int i = 0; i < rooms.Count; i++)
            {
                ZTableRoom.Entry room = rooms[i];
                if (room.Id == roomId ||
                    room.Id == nextRoomId)
                    continue;
                var desc = Singleton<ZAssetBundleManager>.Instance.GetBundleDescForRoomEntrty(room.Id);
                if (IsDownload(desc))
                {
                    if (!IsExistTask(existTasks, room.Id))
                    {
                        downLoadRoom.Add(ZTableManager.Instance.GetRoomByID(room.Id), desc);
                    }
                }
            }

            foreach (var _room in downLoadRoom)
            {
                ZTableRoom.Entry entry = _room.Key;
                ZAssetBundleDesc desc = _room.Value;
                UnityEngine.Debug.Log("ZRoomChapterLogic BackGroundDownLoadRoomBundle AddDownLoadBundle bundle:" + desc.bundle);
                // Each bundle is queued with its room entry as user data, which is what
                // IsExistTask and the InitRoomDownloadState search match on.
                Singleton<ZAssetBundleManager>.Instance.AddDownLoadBundle(desc.bundle, entry);
            }

        }
    }


    // 判断是否缓存
    private bool IsDownload(ZAssetBundleDesc desc)
    {
        // Needs download only when the description exists, the bundle is remote, its version is
        // not cached and no base bundle loader by that name exists; a null description always
        // gives false.
        if (desc != null)
        {
            IAssetLoader bundleLoader = Singleton<ZAssetBundleManager>.Instance.GetBaseBundleByName(desc.bundle);
            bool isRemote = desc.isRemote;
            bool isCache = Singleton<ZAssetBundleManager>.Instance.IsVersionCached(desc);
            UnityEngine.Debug.Log((string.Format("ZRoomChapterLogic IsDownload isRemote:{0} isCache:{1} bundleLoader:{2}", isRemote, isCache, bundleLoader == null ? "is null" : "not null")));
            return (isRemote && !isCache && bundleLoader == null);
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Linear scan returning true at the first task whose UserData is a room entry with roomId;
    /// null tasks and tasks carrying other user data are skipped.
    /// </summary>
    private bool IsExistTask(List<ZAssetBundleTask> tasks, int roomId)
    {
        for (int i = 0; i < tasks.Count; i++)
        {
            var task = tasks[i];
            if (task != null && task.UserData != null && task.UserData is ZTableRoom.Entry)
            {
                UnityEngine.Debug.Log("ZRoomChapterLogic taskId id:" + task.SerialId);
                ZTableRoom.Entry _roomEntry = task.UserData as ZTableRoom.Entry;
                if (_roomEntry != null)
                {
                    if (_roomEntry.Id == roomId)
                    {
                        UnityEngine.Debug.Log("ZRoomChapterLogic BackGroundDownLoadRoomBundle IsExistTask taskId :" + task.SerialId + " roomId:" + roomId);
                        return true;
                    }
                }
            }
        }

        return false;
    }

    private void OnDownloadRoom(GameEvents.DownloadRoom e)
    {
        int taskId = e.taskId;
        ZTableRoom.Entry entry = e.entry;
        ZAssetBundleDesc assetBundleDesc = Singleton<ZAssetBundleManager>.Instance.GetBundleDescForRoomEntrty(entry.Id);
        // IsDownload is checked again here, so a bundle that no longer needs downloading when this
        // runs gets -1 instead of a new task.
        if (IsDownload(assetBundleDesc))
        {
            UnityEngine.Debug.Log("ZRoomChapterLogic OnDownloadRoom roomId:" + entry.Id + " taskId:" + taskId);
            // The room entry travels with the request as user data, letting later pool searches
            // map the task back to this room.
            Singleton<ZAssetBundleManager>.Instance.AddDownLoadBundle(assetBundleDesc.bundle, entry, (task, errormsg) =>
            {
                // The caller hears back whether the task ends DONE or FAILED.
                if (e.callBack != null)
                {
                    e.callBack(task.SerialId);
                }
            });
        }
        else
        {
            if(e.callBack != null) { 
                e.callBack(-1);
            }
        }
    }


    // 判断是否是资源加载器
    private bool IsAssetBundle(ZAssetBundleDesc desc)
    {
        // Ready only when the version is cached and a base bundle loader by that name exists. It
        // is not the inverse of IsDownload: a cached bundle with no loader gives false from both.
        if (desc != null)
        {
            IAssetLoader bundleLoader = Singleton<ZAssetBundleManager>.Instance.GetBaseBundleByName(desc.bundle);
            bool isCache = Singleton<ZAssetBundleManager>.Instance.IsVersionCached(desc);
            UnityEngine.Debug.Log((string.Format("ZRoomChapterLogic IsAssetBundle isCache:{0} bundleLoader:{1}", isCache, bundleLoader == null ? "is null" : "not null")));
            return (isCache && bundleLoader != null);
        }
        else
        {
            return false;
        }
    }
}
