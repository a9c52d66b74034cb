/*
 * Holds one daily task's fields: display text and icon, task type with its parameter, display
 * order and reward amounts.
 */
using Zealot.Common;

public class ZDailyTask
{
    public int id;
    public string name;
    public string desc;
    public string icon;
    public ZDailyTaskType taskType;
    public int taskPara;
    public string relevantDialogName;
    public int order;
    public int rewardActivity;
    public int rewardCoin;
    public int rewardDiamond;
    public int rewardEnergy;
}
