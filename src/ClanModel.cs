/*
 * Holds one guild as the server sends it. The constructor copies the scalar fields out of a single
 * JSON object through the Model getters, works out the join state, and builds the president from
 * that same object. Member rows arrive separately through SetMembers, and RemoveMember keeps
 * member_count in step when a row is dropped. The nested MemberModel and ApplyModel each keep a
 * reference back to their ClanModel, and is_president reads through that reference.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJson;

/// <summary>
/// 公会模型
/// </summary>
public class ClanModel : Model {

    /// <summary>
    /// Filled only by SetMembers and shrunk by RemoveMember. The members property hands out this
    /// same list instance, so callers that edit it change the guild's state directly.
    /// </summary>
    private List<MemberModel> mMembers = new List<MemberModel>();

	public ClanModel (){}

    public ClanModel(JsonObject info) :base(info)
    {
        name = GetString("name");
        desc = GetString("desc");
        member_count = GetInt("mem_cnt");
        member_limit = GetInt("max_mem");
        has_cnt = GetInt("has_cnt");
        not_cnt = GetInt("not_cnt");
        // total and idx are read only when present, so power and ranking stay 0 for server lists
        // that leave them out.
        if (info.ContainsKey("total"))
        {
            power = GetInt("total");
        }
        if (info.ContainsKey("idx"))
        {
            ranking = GetInt("idx");
        }
        //是否已申请加入
        if (info.ContainsKey("state"))
        {
            int zh = GetInt("state");
            // Only states 1 and 2 change anything. Any other value, or a missing state key, leaves
            // both is_applying and is_joined false.
            switch (zh)
            {
                case 1:
                    is_applying = true;//有过申请，但还没有通过
                    break;
                case 2:
                    is_joined = true;
                    break;
            }
            
        }
        // The president is read from the same JSON as the guild, so the member constructor takes
        // its name from pname when that key is there.
        president = new MemberModel(this, info);
        // add_time is read as an int here, so fractional seconds are dropped. The base constructor
        // has already parsed the same key into add_time.
        create_time = Util.TimestampToDateTime(GetInt("add_time"));
    }

    /// <summary>
    /// 名称
    /// </summary>
    public string name { get; private set; }
    /// <summary>
    /// 描述
    /// </summary>
    public string desc { get; private set; }

    /// <summary>
    /// 已加入
    /// </summary>
    public bool is_joined { get; protected set; }
    /// <summary>
    /// 排名
    /// </summary>
    public int ranking { get; private set; }
    /// <summary>
    /// 总战力
    /// </summary>
    public int power { get; private set; }
    /// <summary>
    /// 活跃成员数
    /// </summary>
    public int has_cnt { get; private set; }
    /// <summary>
    /// 不活跃成员数
    /// </summary>
    public int not_cnt { get; private set; }
    /// <summary>
    /// 当前人数
    /// </summary>
    public int member_count { get; private set; }
    /// <summary>
    /// 成员上限
    /// </summary>
    public int member_limit { get; private set; }

    /// <summary>
    /// 是否已满
    /// </summary>
    public bool is_full
    {
        get
        {
            // True when there are no free slots. For
            // example, limit 30 with 30 members gives true; 29 members gives false.
            return member_count >= member_limit;
        }
    }
   
    /// <summary>
    /// 创建时间
    /// </summary>
    public DateTime create_time{ get; private set; }
    /// <summary>
    /// 会长
    /// </summary>
    public MemberModel president { get; private set; }

    public List<MemberModel> members
    {
        get
        {
            return mMembers;
        }
    }

    /// <summary>
    /// 是否已申请
    /// </summary>
    public bool is_applying { get; private set; }

    /// <summary>
    /// Appends one MemberModel per JSON row to the existing list without clearing it. member_count
    /// is not changed here and keeps the server's mem_cnt.
    /// </summary>
    public void SetMembers(List<JsonObject> list)
    {
        list.ForEach(m => mMembers.Add(new MemberModel(this, m)));       
    }

    /// <summary>
    /// member_count drops only when List.Remove finds the member. For example, with a count of 10,
    /// removing a listed member gives 9 and returns true, while an unlisted one leaves 10 and
    /// returns false.
    /// </summary>
    public bool RemoveMember(MemberModel member)
    {
        var flag = mMembers.Remove(member);
        if (flag)
        {
            member_count--;
        }
        return flag;
    }

    public class MemberModel : BasePlayerModel
    {
        public bool is_vice;//是副会长

        public MemberModel() { }

        /// <summary>
        /// Reads pid, name and level through the raw indexer, so these three keys must be present.
        /// is_vice is true for any nonzero value. clan is left unset, so is_president needs clan
        /// assigned before it is read.
        /// </summary>
        public MemberModel(JsonObject info):base(info)
        {
            SetInfo(Convert.ToInt32(info["pid"]), Convert.ToString(info["name"]), Convert.ToInt32(info["level"]));
            note = Convert.ToString(info["note"]);
            is_vice = GetBool("is_vice");
        }

        /// <summary>
        /// Used for rows that belong to a guild. When pname is present, it is written into name
        /// after the base constructor has run.
        /// </summary>
        public MemberModel(ClanModel model, JsonObject info):base(info)
        {
            clan = model;
            if (info.ContainsKey("pname"))
            {
                name = GetString("pname");
            }
            is_vice = GetBool("is_vice");
        }

        public MemberModel(ClanModel model, int p_pid, string p_name, int p_level)
            : base((JsonObject)null)
        {
            clan = model;
            SetInfo(p_pid, p_name, p_level);
            is_vice = GetBool("is_vice");
        }

        public ClanModel clan { get; set; }

        /// <summary>
        /// 是否是会长
        /// </summary>
        public bool is_president
        {
            // Needs clan and clan.president to be set. A member counts as president when its pid
            // equals the president's pid.
            get
            {
                return pid == clan.president.pid;
            }
        }

        /// <summary>
        /// 是否是干部
        /// </summary>
        public bool is_admin
        {
            get
            {
                return is_president || is_vice;
            }
        }
        

        private void SetInfo(int p_pid, string p_name, int p_level)
        {
            pid = p_pid;
            name = p_name;
            level = p_level;
        }
    }

    /// <summary>
    /// 申请信息
    /// </summary>
    public class ApplyModel : BasePlayerModel
    {
        /// <summary>
        /// Wraps one join application. The id key is read again here, and clan_id comes from the
        /// row itself rather than from c.
        /// </summary>
        public ApplyModel(ClanModel c, JsonObject obj) : base(obj)
        {
            clan = c;
            id = GetInt("id");
            desc = GetString("desc");
            clan_id = GetInt("clan_id");

        }
        public ClanModel clan { get; protected set; }

        public int clan_id { get; protected set; }

        public string desc { get; protected set; }

        public int id { get; protected set; }
    }
}
