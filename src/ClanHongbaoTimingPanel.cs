/*
 * Lets the player pick an hour and a quarter-hour slot on two snapping sliders, then publish a
 * clan red packet either for today at that time or as a daily timed release. Start fills the
 * labels from hongbaoModel and chooses the mode. After a 0.4 second wait it snaps both sliders to
 * the next slot after the current clock time. The drag handlers keep hIdx and mIdx in step with
 * the slider values. getTime turns them into today's timestamp, which sendHandler checks and
 * doPublish sends.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ClanHongbaoTimingPanel : PopupView
{
		private const int hMaxCount = 24;
		private const int mMaxCount = 3;
		
		public ClanHongBaoPublishModel hongbaoModel;
		
		//当前红包数量
		private UILabel hongbao_txt;
		//红包名称
		private UILabel txt1;
		//显示红包定向对象
		private UILabel txt2;
		//红包祝福语
		private UILabel txt3;
		//今日还剩多少可以定向发放的红包
		private UILabel txt4;
		
		private UIButton btn_day;
		private UIButton btn_timing;
		private UIButton btn_send;
		
		//时间控制
		private UIProgressBar hProgress;
		private UIProgressBar mProgress;
		
		private UIScrollView hScrollView;
		private UIScrollView mScrollView;
		
		//时间 发放小时 分钟数
		private UILabel time_txt1;
		
		//24小时标签
		private UILabel s1_label;
		
		
		//小时总数
		private int hCount;
		//当前小时数
		private int hIdx;
		
		// 小时对应的高度比例
		private List<float> hHeightAry = new List<float>();
		
		//分钟总数
		private int mCount;
		//当前分钟
		private int mIdx;
		
		//分钟对应的高度比例
		private List<float> mHeightAry = new List<float>();
		//分钟数组
		private int[] mAry = new int[]{0,15,30,45};
		
		//发放的状态 true 今天 falase 以后
		private bool isDay = true;
		

		IEnumerator Start ()
		{
				base.Start();
				Transform trans = base.transform;
				hongbao_txt = Util.Find<UILabel>(trans,"Container/info/hongbao_txt");
				txt1 = Util.Find<UILabel>(trans,"Container/info/txt1");
				txt2 = Util.Find<UILabel>(trans,"Container/info/txt2");
				txt3 = Util.Find<UILabel>(trans,"Container/info/txt3");
				txt4 = Util.Find<UILabel>(trans,"Container/info/txt4");
				
				btn_day = Util.Find<UIButton>(trans, "Container/btn/btn_day");
				btn_timing = Util.Find<UIButton>(trans,"Container/btn/btn_timing");
				
				btn_send = Util.Find<UIButton>(trans,"Container/time/btn_send");
				
				hProgress = Util.Find<UIProgressBar>(trans,"Container/time/s1");
				mProgress = Util.Find<UIProgressBar>(trans,"Container/time/s2");
				
				// The s1 and s2 objects each carry both a progress bar and a scroll view, so a
				// finished drag on the scroll view runs the snap handler for the matching bar.
				hScrollView = Util.Find<UIScrollView>(trans,"Container/time/s1");
				mScrollView = Util.Find<UIScrollView>(trans,"Container/time/s2");
				
				time_txt1 = Util.Find<UILabel>(trans,"Container/time/txt1");
				
				s1_label = Util.Find<UILabel>(trans,"Container/time/s1/Label");
				
				// Fixed at 0, so the hours shown run from 0 to 23 and an index into hHeightAry
				// equals the clock hour, which the snapping after the wait relies on.
				int nowHour = 0;
				
				
				//小时数量
				hCount = hMaxCount - nowHour;
				List<int> t_h_idx = new List<int>();
				for(int i = 0;i < hCount;i++){
					// Evenly spaced stops from 0 to 1: with 24 hours, hour i sits at i/23, so hour
					// 12 is at about 0.522 and hour 23 at exactly 1.
					hHeightAry.Add(i * 1f / (hCount - 1));
					t_h_idx.Add(nowHour+i);
				}
				s1_label.text = string.Join("\n",t_h_idx.ConvertAll(m=>m.ToString()).ToArray());
				//分钟数量
				mCount = mMaxCount;
				for(int i = 0;i < mCount;i ++)
				{
						mHeightAry.Add(i * 1.0f / mCount);
						
				}
				// Three steps give stops 0, 1/3 and 2/3, and this extra 1 makes four entries, one
				// for each value in mAry.
				mHeightAry.Add(1f);
				
				hScrollView.onDragFinished += OnHDragHandler;
				mScrollView.onDragFinished += OnMDragHandler;
				
				EventDelegate.Add(btn_day.onClick, dayHandler);
				EventDelegate.Add(btn_timing.onClick,timingHandler);
				EventDelegate.Add(btn_send.onClick, sendHandler);
				
				txt4.text = string.Format("{0}/{1}",hongbaoModel.day_left, hongbaoModel.day_max);
				hongbao_txt.text = "x"+hongbaoModel.count.ToString();
				txt1.text = hongbaoModel.typeString;
				txt3.text = hongbaoModel.content;		
				
				
				// With pur_id 0 the packet can only use the daily timing, so both mode buttons are
				// locked and the target and daily-left labels are hidden. With no sends left today
				// the same lock applies, but the labels stay visible.
				if(hongbaoModel.pur_id == 0){
					
					timingHandler();
					
					txt2.gameObject.SetActive(false);
					txt4.gameObject.SetActive(false);
					
					btn_day.isEnabled = false;
					btn_timing.isEnabled = false;
					ShowTimingButton();
					
				}else if(hongbaoModel.day_left == 0){
					timingHandler();
					
					btn_day.isEnabled = false;
					btn_timing.isEnabled = false;
					ShowTimingButton();
				}else{
					dayHandler();
				}					
				
				yield return new WaitForSeconds(0.4f);
				
				DateTime d = DateTime.Now;
				
				// Picks the first slot at least 5 minutes away. Slot 0 never passes the test, so
				// 12 past selects index 2 (30) and 38 past selects index 3 (45).
				for(int i=0;i<mAry.Length;i++)
				{
						if(d.Minute < mAry[i] - 5)
						{
								setMProgress(mHeightAry[i],i);
								break;
						}
				}
				// Past 40 minutes the next hour is chosen, with index 1 (15) after 55 past and
				// index 0 otherwise, so 14:50 becomes 15:00 and 14:57 becomes 15:15. At hour 23
				// the hour is kept.
				if(d.Minute > 40)
				{
						if(d.Hour == 23)
						{
								setHProgress(hHeightAry[d.Hour],d.Hour);
						}
						else
						{
								setHProgress(hHeightAry[d.Hour+1],d.Hour+1);
						}
						if(d.Minute > 55)
						{
								setMProgress(mHeightAry[1],1);
						}
						else
						{
								setMProgress(mHeightAry[0],0);
						}
				}
				else
				{
						setHProgress(hHeightAry[d.Hour],d.Hour);
				}
				hScrollView.UpdatePosition();
				mScrollView.UpdatePosition();
		}
		
		/// <summary>
		/// Hides the today button and shifts the timing button 124 units left; the new vector takes
		/// only x and y, so z becomes 0.
		/// </summary>
		private void ShowTimingButton(){
			btn_day.gameObject.SetActive(false);
			Vector3 pos = btn_timing.transform.localPosition;
			btn_timing.transform.localPosition = new Vector3(
				pos.x - 124,pos.y);
		}
		
		void OnHDragHandler()
		{
				// Snap tolerance is 1/hCount/2, which is 1/48 (about 0.021). A value of 0.5 fails
				// hour 11 (0.478 + 0.021 = 0.499) and snaps to hour 12 (0.522).
				float d = 1f/hCount/2;
				if(hProgress.value < d)
				{
						setHProgress(0,0);
						return;
				}
				if(hProgress.value > 1 - d)
				{
						setHProgress(1,hCount - 1);
						return;
				}
				for(int i=0;i<hCount;i++)
				{
						if(hProgress.value < hHeightAry[i] + d)
						{
								setHProgress(hHeightAry[i],i);
								break;
						}
				}
		}
		
		private void setHProgress(float  value,int idx)
		{
				hProgress.value = value;
				hIdx = idx;
		}
		
		private void setMProgress(float value,int idx)
		{
				mProgress.value = value;
				mIdx = idx;
		}
		
		void OnMDragHandler()
		{
				// Here d is 1/6, and the ends use fixed bounds: below 0.1 snaps to 00, above 0.8
				// snaps to value 1 with index mCount, which is mAry[3], 45 minutes.
				float d = 1f/mCount/2;
				if(mProgress.value < 0.1f)
				{
						setMProgress(0,0);
						return;
				}
				if(mProgress.value > 0.8f)
				{
						setMProgress(1,mCount);
						return;
				}
				// Only indices 0 to 2 are tried; 0.4 fails index 0 (0 + 0.167) and snaps to index
				// 1 (1/3, 15 minutes).
				for(int i=0;i<mCount;i++)
				{
						if(mProgress.value < mHeightAry[i] + d)
						{
								setMProgress(mHeightAry[i],i);
								break;
						}
				}
		}
		
		//发送 发放红包
		void sendHandler()
		{
				// Only today mode refuses a time already past; the daily timing is sent with
				// whatever time is chosen.
				if(Util.DateTimeToTimestamp(DateTime.UtcNow) > getTime() && isDay)
				{
						MessageBox.alert("无法指定过去的时间发放。",1,null);
						return;
				}
				StartCoroutine(doPublish(hongbaoModel));
				return;		
		}
		
		//立即发放 button
		void dayHandler()
		{
				isDay = true;
				time_txt1.text = "[ab3e3e]发放时间: [-][78523a]今日定时发放可以根据您预定的时间，发放红包。[-]";
				btn_day.isEnabled = false;
				btn_timing.isEnabled = true;

		}
		
		//获取设定的发放时间戳
		private int getTime()
		{
				DateTime now = DateTime.Now;
				// Today's local date at the chosen hour and slot minute, converted to UTC and then
				// to a timestamp; hIdx 15 with mIdx 2 gives today 15:30 local.
				DateTime d = new DateTime(now.Year,now.Month,now.Day,hIdx,mAry[mIdx],0,DateTimeKind.Local).ToUniversalTime();
				int time = Util.DateTimeToTimestamp(d);
				return time;
		}
		
		//定时发放 button
		void timingHandler()
		{
				isDay = false;
				time_txt1.text = "[ab3e3e]发放时间: [-][78523a]每日定时将会根据当前红包的情况，每天按照指定时间发放红包。[-]";
				
				
				btn_day.isEnabled = true;
				btn_timing.isEnabled = false;
		}

		private IEnumerator doPublish(ClanHongBaoPublishModel model)
		{
				//发放时间戳 发放类型isDay
				int time = getTime();
				yield return null;
				PomeloRequest req = null;
				// A packet with a pur_id goes to putToClan with type 1 for today and 2 for the
				// daily timing. Otherwise openClanGift gets only the model id and time.
				if(model.pur_id > 0){
					int type = isDay ? 1:2;
					req = NetworkManager.instance.Request(
							"player.redHandler.putToClan",
							new SimpleJson.JsonObject{
							{"pur_id",model.pur_id},
							{"time",time},
							{"type",type}}
						);
				}else{
					req = NetworkManager.instance.Request(
							"player.redHandler.openClanGift",
							new SimpleJson.JsonObject{
							{"id",model.id},
							{"time",time}}
						);
					
				}
				while(!req.IsDone)
				{
					yield return null;
				}
				PomeloResponse resp = req.Response;
				// An error response shows the server message and leaves the panel open; success
				// refreshes the red packet list and closes it.
				if(!resp.IsOk)
				{
					MessageBox.alert(resp.getErr(),1f,null);
					yield break;
				}
				if(isDay)
				{
						MessageBox.alert("红包已设置发放",1f,null);
				}else{
						MessageBox.alert("红包已设置定时发放",1f,null);
				}
				ClanHongBaoList.RefreshList();
				Close(AnimatorType.None,null,true,0.2f);
				
		}

}
