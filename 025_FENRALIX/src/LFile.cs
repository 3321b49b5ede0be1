using System;
using System.Timers;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace FENRALIX
{
	/// <summary>
	/// Windows Forms component that opens and manages a license file.
	/// </summary>
	[ToolboxItem (true)]
	[System.Drawing.ToolboxBitmap(typeof(SomeClass), "FENRALIX.LFile.bmp")]
	[System.ComponentModel.Design.Serialization.DesignerSerializer(typeof(FENRALIX.LFileSerializer), typeof(System.ComponentModel.Design.Serialization.CodeDomSerializer))]
	[System.ComponentModel.Designer(typeof(FENRALIX.LFileDesigner))]
	public partial class LFile : System.Windows.Forms.Control
	{
		int m_handle;

		uint m_timerID;
		bool m_statusInit;

		bool m_ExecTimerInit;
		uint m_execTimerID;

		int m_execTimerExpired;
		int m_lastStatus;
		bool m_startup;
		bool m_lastPersisted;
		bool m_statusChgPending;
		int m_lastError;
		String m_fileName;
		String m_password;
		SKLFTYPES m_type;
		int m_openFlags;
		int m_semHandle;
		String m_semPath;
		String m_semPrefix;
		SKSEMTYPES m_semType;
		unsafe SByte* m_dateFormat;
		unsafe SByte* m_timeFormat;
		bool m_bUseLastUsedTime;
		int m_statusChkInterval;
		int m_execTime;
		int m_cpAlgorithm;
		String m_cpDrive;
		String m_cpFile;
		int m_cpTolerance;
		int m_cpFlags;
		bool m_ezTrial;
		int m_ezTrialReturn;
		bool m_bUseEZTrigger;
		int m_tcAlgorithms;
		int m_tcSeed;
		int m_tcRegKey2Seed;
		String m_tcDrive;
		String m_tcFile;
		bool m_bEnabled;
		int m_lastReturnedCPCompno;
		int m_lastUsedCPAlgorithms;
		System.Drawing.Bitmap bm;
		System.Timers.Timer pExecTimer;
		System.Timers.Timer pStatusTimer;

		#region delegate __Delegate_Error
		public delegate void __Delegate_Error();
		public event __Delegate_Error Error;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected void raise_Error() 
		{
			if(Error!=null) Error();
		}
		#endregion
		#region delegate __Delegate_StatusChanged
		public delegate void __Delegate_StatusChanged(bool startup);
		public event __Delegate_StatusChanged StatusChanged;
		#pragma warning disable 0169
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected void raise_StatusChanged(bool i1) 
		{
			if(StatusChanged!=null) StatusChanged(i1);
		}
		#pragma warning restore 0169
		#endregion
		#region delegate __Delegate_CPCheckFailed
		public delegate void __Delegate_CPCheckFailed();
		public event __Delegate_CPCheckFailed CPCheckFailed;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected void raise_CPCheckFailed() 
		{
			if(CPCheckFailed!=null) CPCheckFailed();
		}
		#endregion
		#region delegate __Delegate_ClockTurnedBack
		public delegate void __Delegate_ClockTurnedBack();
		public event __Delegate_ClockTurnedBack ClockTurnedBack;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected void raise_ClockTurnedBack() 
		{
			if(ClockTurnedBack!=null) ClockTurnedBack();
		}
		#endregion
		#region delegate __Delegate_Expired
		public delegate void __Delegate_Expired();
		public event __Delegate_Expired Expired;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected void raise_Expired() 
		{
			if(Expired!=null) Expired();
		}
		#endregion
		#region delegate __Delegate_TimerExpired
		public delegate void __Delegate_TimerExpired();
		public event __Delegate_TimerExpired TimerExpired;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected void raise_TimerExpired() 
		{
			if(TimerExpired!=null) TimerExpired();
		}
		#endregion
		#region delegate __Delegate_Trigger
		public delegate void __Delegate_Trigger(int event_num,int event_data);
		public event __Delegate_Trigger Trigger;
		#pragma warning disable 0169
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected void raise_Trigger(int i1,int i2) 
		{
			if(Trigger!=null) Trigger(i1,i2);
		}
		#pragma warning restore 0169
		#endregion

		int CheckError(int code)
		{
			this.m_lastError = code;
			// Codes 0, 1, 22 and 30 count as success and leave the Error event unraised; every
			// other code, including any negative one, raises it. The code is stored in either
			// case, so LastErrorNumber always reflects the latest call.
			bool isSuccess = code >= 0 && (code <= 1 || code == 22 || code == 30);
			if (!isSuccess)
			{
				this.raise_Error();
			}
			return code;
		}

		/// <summary>
		/// Re-evaluates the license status, raises the matching events, and returns 1 when expired
		/// or 0 otherwise. In design mode or with no open file it raises nothing and returns 1.
		/// </summary>
		unsafe int CheckStatus()
		{
			bool expired = true;
			if (!base.DesignMode && m_handle != 0)
			{
				int status = this.m_lastStatus;
				bool useEZTrial = this.m_ezTrial && !base.DesignMode;
				if (useEZTrial)
				{
					// The library writes its error code through this buffer. The buffer is freed
					// below on every path through this branch.
					int* ptr = (int*)Module1.@new(4u);
					status = Module1.pp_eztrial1test(m_handle, ptr);
					// A stored EZTrial open result other than 4 overrides a test result of 4, so a
					// non-expiry state recorded at open time is not lost here.
					if (status == 4 && this.m_ezTrialReturn != 4)
					{
						status = this.m_ezTrialReturn;
					}
					// A zero return means the real status is in the out-buffer. It is reported
					// through CheckError, and expired stays at its default of true.
					if (status == 0)
					{
						status = *ptr;
						CheckError(*ptr);
					}
					else
					{
						expired = (status == 4 || status == 5);
					}
					Module1.delete((void*)ptr);
					// The specific events fire only on a transition, so repeated checks in the
					// same state do not raise them again.
					if (status != this.m_lastStatus)
					{
						if (status == 3)
						{
							this.raise_CPCheckFailed();
						}
						else if (status == 4)
						{
							expired = true;
							this.raise_Expired();
						}
						else if (status == 5)
						{
							this.raise_ClockTurnedBack();
						}
					}
				}
				else
				{
					bool libExpired = Module1.pp_expired(m_handle) != 0;
					if (libExpired)
					{
						expired = true;
					}
					else
					{
						expired = false;
					}
					// Expiry is raised only on the change into status 4. The clock test runs only
					// when that branch is not taken.
					if (expired && this.m_lastStatus != 4)
					{
						status = 4;
						this.raise_Expired();
					}
					else
					{
						bool isClockTurnedBack = this.IsClockTurnedBack;
						if (isClockTurnedBack && this.m_lastStatus != 5)
						{
							status = 5;
							this.raise_ClockTurnedBack();
						}
					}
				}
				// A change seen while the control is disabled is remembered in m_statusChgPending.
				// It is delivered by the first check after the control is enabled again, even if
				// the status has not changed since.
				bool changed = status != this.m_lastStatus || this.m_statusChgPending;
				if (changed)
				{
					if (this.m_bEnabled)
					{
						this.m_lastStatus = status;
						this.m_statusChgPending = false;
						// m_bEnabled was already checked just above, so StatusChanged always fires
						// here once the status is stored.
						if (this.m_bEnabled)
						{
							this.raise_StatusChanged(this.m_startup);
						}
					}
					else
					{
						this.m_statusChgPending = true;
					}
				}
			}
			return expired ? 1 : 0;
		}

		/// <summary>
		/// Same checks as the parameterless overload, with two additions. force makes StatusChanged
		/// fire even when the status is unchanged, and updateLastUsed writes the last-used date
		/// afterwards. startup is not read; the event carries m_startup.
		/// </summary>
		unsafe int CheckStatus([MarshalAs(UnmanagedType.U1)] bool updateLastUsed, [MarshalAs(UnmanagedType.U1)] bool startup, [MarshalAs(UnmanagedType.U1)] bool force)
		{
			bool expired = true;
			if (!base.DesignMode && m_handle != 0)
			{
				int status = this.m_lastStatus;
				bool useEZTrial = this.m_ezTrial && !base.DesignMode;
				if (useEZTrial)
				{
					int* ptr = (int*)Module1.@new(4u);
					status = Module1.pp_eztrial1test(m_handle, ptr);
					if (status == 4 && this.m_ezTrialReturn != 4)
					{
						status = this.m_ezTrialReturn;
					}
					if (status == 0)
					{
						status = *ptr;
						CheckError(*ptr);
					}
					else
					{
						expired = (status == 4 || status == 5);
					}
					Module1.delete((void*)ptr);
					if (status != this.m_lastStatus)
					{
						if (status == 3)
						{
							this.raise_CPCheckFailed();
						}
						else if (status == 4)
						{
							expired = true;
							this.raise_Expired();
						}
						else if (status == 5)
						{
							this.raise_ClockTurnedBack();
						}
					}
				}
				else
				{
					bool libExpired = Module1.pp_expired(m_handle) != 0;
					if (libExpired)
					{
						expired = true;
					}
					else
					{
						expired = false;
					}
					if (expired && this.m_lastStatus != 4)
					{
						status = 4;
						this.raise_Expired();
					}
					else
					{
						bool isClockTurnedBack = this.IsClockTurnedBack;
						if (isClockTurnedBack && this.m_lastStatus != 5)
						{
							status = 5;
							this.raise_ClockTurnedBack();
						}
					}
				}
				bool changed = status != this.m_lastStatus || force || this.m_statusChgPending;
				if (changed)
				{
					if (this.m_bEnabled)
					{
						this.m_lastStatus = status;
						this.m_statusChgPending = false;
						if (this.m_bEnabled)
						{
							this.raise_StatusChanged(this.m_startup);
						}
					}
					else
					{
						this.m_statusChgPending = true;
					}
				}
				// The last-used update runs after the status evaluation, so the clock test
				// compares against the previously stored value, not one just written.
				if (updateLastUsed)
				{
					this.UpdateLastUsedDate(0);
				}
			}
			return expired ? 1 : 0;
		}

		/// <summary>
		/// Opens the license file, or the EZTrial session when EZTrial is set and the control is
		/// enabled. With reopen false and a file already open, nothing happens and 1 is returned.
		/// Otherwise any open handle is closed first.
		/// </summary>
		unsafe int Open([MarshalAs(UnmanagedType.U1)] bool reopen)
		{
			int num;
			int* ptr = (int*)Module1.@new(4u);
			int* ptr2 = (int*)Module1.@new(4u);
			// The ANSI copies are allocated unmanaged and freed at the end of the method on every
			// path.
			SByte* ptr3 = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(this.m_password).ToPointer();
			SByte* ptr4 = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(this.m_fileName).ToPointer();
			bool flag = this.m_handle != 0 && !reopen;
			if (flag)
			{
				num = 1;
			}
			else
			{
				this.Close();
				bool flag2 = this.m_ezTrial && !base.DesignMode && this.m_bEnabled;
				if (flag2)
				{
					// The raw EZTrial result is kept for CheckStatus. A result of 0 means the real
					// code is in ptr; any other result is treated as a successful open (1).
					this.m_ezTrialReturn = Module1.pp_eztrial1(ptr4, ptr3, ptr, ptr2);
					num = this.m_ezTrialReturn;
					bool flag3 = num == 0;
					if (flag3)
					{
						num = *ptr;
					}
					else
					{
						num = 1;
					}
					// The handle is taken whatever the EZTrial result, whereas the plain open path
					// below takes it only on success.
					this.m_handle = *ptr2;
				}
				else
				{
					num = Module1.pp_lfopen(ptr4, this.m_openFlags, (int)this.m_type, ptr3, ptr2);
				}
				// -1 matches no real status, so the forced check after opening always counts as a
				// change.
				this.m_lastStatus = -1;
				bool flag4 = num == 1;
				if (flag4)
				{
					this.m_handle = *ptr2;
					bool bEnabled = this.m_bEnabled;
					if (bEnabled)
					{
						// The forced check raises StatusChanged while m_startup still holds its
						// startup value; it is cleared only afterwards.
						this.CheckStatus(false, true, true);
						this.m_startup = false;
					}
				}
			}
			Module1.delete((void*)ptr2);
			Module1.delete((void*)ptr);
			System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr3));
			System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr4));
			return num;
		}

		/// <summary>
		/// Returns 1 when nothing is open. The handle is zeroed even if the library's close reports
		/// an error.
		/// </summary>
		int Close()
		{
			int result;
			bool flag = this.m_handle != 0;
			if (flag)
			{
				int num = Module1.pp_lfclose(this.m_handle);
				this.m_handle = 0;
				result = num;
			}
			else
			{
				result = 1;
			}
			return result;
		}

		String GetFile()
		{
			return this.m_fileName;
		}

		/// <summary>
		/// Bit 1 asks the library to reset the last-used values and bit 2 to ignore the time part
		/// when UseLastUsedTime is false. Example: reset with time use off gives flags 3. Returns 1
		/// without a call when no file is open.
		/// </summary>
		int UpdateLastUsedDate(int reset)
		{
			int result;
			bool flag = this.m_handle != 0;
			if (flag)
			{
				int num = 0;
				bool flag2 = reset != 0;
				if (flag2)
				{
					num |= 1;
				}
				bool flag3 = !this.m_bUseLastUsedTime;
				if (flag3)
				{
					num |= 2;
				}
				result = this.CheckError(Module1.pp_upddate(this.m_handle, num));
			}
			else
			{
				result = 1;
			}
			return result;
		}

		/// <summary>
		/// On any result other than 1 all three outputs are zeroed, so callers never see partial
		/// values.
		/// </summary>
		unsafe int GetVar(int field, int* monthHours, int* dayMinutes, int* yearSecs)
		{
			int num = Module1.pp_getvardate(m_handle, field, monthHours, dayMinutes, yearSecs);
			bool flag = num != 1;
			if (flag)
			{
				*dayMinutes = 0;
				*monthHours = 0;
				*yearSecs = 0;
			}
			return num;
		}

		unsafe int GetVar(int field, int* value)
		{
			// Reads into a temporary buffer and copies it out, so value receives 0 on failure
			// rather than whatever the library left there.
			int* ptr = (int*)Module1.@new(4u);
			int num = Module1.pp_getvarnum(m_handle, field, ptr);
			bool flag = num != 1;
			if (flag)
			{
				*ptr = 0;
			}
			*value = *ptr;
			Module1.delete((void*)ptr);
			return num;
		}

		unsafe int GetVar(int field, SByte* value)
		{
			int num = Module1.pp_getvarchar(m_handle, field, value);
			bool flag = num != 1;
			// On failure the buffer becomes an empty string. The caller must supply a buffer large
			// enough for the field.
			if (flag)
			{
				*value = 0;
			}
			return num;
		}

		int SetVar(int field, int value)
		{
			return Module1.pp_setvarnum(m_handle, field, value);
		}

		unsafe int SetVar(int field, SByte* value)
		{
			return Module1.pp_setvarchar(m_handle, field, value);
		}

		/// <summary>
		/// Sets a date based field in the license file, such as the expiration date fields. Works in conjunction with the GetVarDate method.
		/// All three integer arguments must be specified even if one or more is not used.
		/// </summary>
		public int SetVarDate(SKGETVARDATE field, int month_hours, int day_minutes, int year_secs)
		{
			int result = this.CheckError(Module1.pp_setvardate(this.m_handle, (int)field, month_hours, day_minutes, year_secs));
			return result;
		}

		/// <summary>
		/// The date is parsed with the current date format before storing. StringToDate's
		/// out-parameters are passed as year, month, day but forwarded as month, day, year,
		/// matching pp_setvardate's order.
		/// </summary>
		unsafe int SetVarDate(int field, SByte* date)
		{
			int year = 0;
			int month = 0;
			int day = 0;
			this.StringToDate(date, this.m_dateFormat, ref year, ref month, ref day);
			int num = Module1.pp_setvardate(this.m_handle, field, month, day, year);
			return num;
		}

		unsafe int SetVarTime(int field, SByte* time)
		{
			int hours = 0;
			int minutes = 0;
			int seconds = 0;
			this.StringToTime(time, this.m_timeFormat, ref hours, ref minutes, ref seconds);
			// Time fields share the date setter. Hours, minutes and seconds occupy the month, day
			// and year slots.
			int num = Module1.pp_setvardate(m_handle, field, hours, minutes, seconds);
			return num;
		}

		/// <summary>
		/// Splits text into up to three alphanumeric tokens, skipping separator runs, and returns
		/// how many tokens are non-empty. Example: "12/05/2024" gives "12", "05", "2024" and
		/// returns 3. The output buffers must each hold the longest token plus its terminator.
		/// </summary>
		unsafe int ParseDateString(SByte* text, SByte* first, SByte* second, SByte* third)
		{
			SByte* ptr = text;
			third[0] = 0;
			second[0] = 0;
			first[0] = 0;
			SByte* ptr2 = first;
			bool separatorFound = false;
			int num = (int)Module1.strlen(ptr);
			for (int i = 0; i < num; i++)
			{
				if ((int)Module1.isalnum(*ptr) != 0)
				{
					if (separatorFound)
					{
						// A token ends at the first alphanumeric character after a separator, so a
						// separator run between tokens is consumed whole.
						break;
					}
					ptr2[0] = ptr[0];
					ptr2++;
					ptr++;
				}
				else
				{
					separatorFound = true;
					ptr++;
				}
			}
			ptr2[0] = 0;
			separatorFound = false;
			ptr2 = second;
			num = (int)Module1.strlen(ptr);
			for (int i = 0; i < num; i++)
			{
				if ((int)Module1.isalnum(*ptr) != 0)
				{
					if (separatorFound)
					{
						break;
					}
					ptr2[0] = ptr[0];
					ptr2++;
					ptr++;
				}
				else
				{
					separatorFound = true;
					ptr++;
				}
			}
			ptr2[0] = 0;
			ptr2 = third;
			// The last token stops at the first non-alphanumeric character and ignores the rest of
			// the string.
			num = (int)Module1.strlen(ptr);
			for (int i = 0; i < num; i++)
			{
				if ((int)Module1.isalnum(*ptr) == 0)
				{
					break;
				}
				ptr2[0] = ptr[0];
				ptr2++;
				ptr++;
			}
			ptr2[0] = 0;
			int num4 = 0;
			bool flag7 = first[0] != 0;
			if (flag7)
			{
				num4++;
			}
			bool flag8 = second[0] != 0;
			if (flag8)
			{
				num4++;
			}
			bool flag9 = third[0] != 0;
			if (flag9)
			{
				num4++;
			}
			return num4;
		}

		/// <summary>
		/// Finds the first index of each of the three field letters in format, case-insensitively;
		/// a missing letter yields the string length. Each position is the count of the other two
		/// indexes it exceeds, giving 0, 1 or 2. Example: a month-day-year format gives month 0,
		/// day 1, year 2.
		/// </summary>
		unsafe void DatePositions(SByte* format, ref int yearPos, ref int monthPos, ref int dayPos)
		{
			int ch;
			int num = 0;
			for (;;)
			{
				ch = (int)format[num];
				if (ch == 0)
				{
					break;
				}
				ch = (int)Module1.toupper((SByte)format[num]);
				if (ch == 89)
				{
					break;
				}
				num++;
			}
			int num2 = 0;
			for (;;)
			{
				ch = (int)format[num2];
				if (ch == 0)
				{
					break;
				}
				ch = (int)Module1.toupper((SByte)format[num2]);
				if (ch == 77)
				{
					break;
				}
				num2++;
			}
			int num3 = 0;
			for (;;)
			{
				ch = (int)format[num3];
				if (ch == 0)
				{
					break;
				}
				ch = (int)Module1.toupper((SByte)format[num3]);
				if (ch == 68)
				{
					break;
				}
				num3++;
			}
			dayPos = 0;
			monthPos = 0;
			yearPos = 0;
			bool flag7 = num > num2;
			if (flag7)
			{
				yearPos++;
			}
			bool flag8 = num > num3;
			if (flag8)
			{
				yearPos++;
			}
			bool flag9 = num2 > num;
			if (flag9)
			{
				monthPos++;
			}
			bool flag10 = num2 > num3;
			if (flag10)
			{
				monthPos++;
			}
			bool flag11 = num3 > num;
			if (flag11)
			{
				dayPos++;
			}
			bool flag12 = num3 > num2;
			if (flag12)
			{
				dayPos++;
			}
		}

		/// <summary>
		/// Two-digit years are windowed: 0 to 69 become 2000 to 2069 and 70 to 99 become 1970 to
		/// 1999. Example: "05" gives 2005 and "85" gives 1985. -1 signals an invalid year.
		/// </summary>
		unsafe int StringToYear(SByte* text)
		{
			int num = Module1.atol(text);
			bool flag = num >= 0;
			if (flag)
			{
				bool flag2 = num < 70;
				if (flag2)
				{
					num += 2000;
				}
				else
				{
					bool flag3 = num < 100;
					if (flag3)
					{
						num += 1900;
					}
				}
			}
			// A zero from atol on non-empty text is accepted only when the text starts with the
			// digit zero, and then 0 is returned without the year range check. Any other
			// non-numeric text gives -1.
			bool flag4 = num == 0 && text[0] != 0;
			if (flag4)
			{
				bool flag5 = text[0] != 48;
				if (flag5)
				{
					num = -1;
				}
			}
			else
			{
				bool flag6 = !this.IsValidYear(num);
				if (flag6)
				{
					num = -1;
				}
			}
			return num;
		}

		/// <summary>
		/// Returns the day from 1 to 31, or -1 when invalid. Text that parses to zero is accepted
		/// only when it begins with the digit zero, in which case 0 is returned unchecked.
		/// </summary>
		unsafe int StringToDay(SByte* text)
		{
			int num = Module1.atol(text);
			bool flag = num == 0 && text[0] != 0;
			if (flag)
			{
				bool flag2 = text[0] != 48;
				if (flag2)
				{
					num = -1;
				}
			}
			else
			{
				bool flag3 = !this.IsValidDay(num);
				if (flag3)
				{
					num = -1;
				}
			}
			return num;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		bool IsValidYear(int value)
		{
			int result;
			bool flag = value > 0 && value <= 9999;
			if (flag)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return result != 0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		bool IsValidMonth(int value)
		{
			int result;
			bool flag = value >= 1 && value <= 12;
			if (flag)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return result != 0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		bool IsValidDay(int value)
		{
			int result;
			bool flag = value >= 1 && value <= 31;
			if (flag)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return result != 0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		bool IsValidHour(int value)
		{
			int result;
			bool flag = value >= 0 && value < 24;
			if (flag)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return result != 0;
		}

		/// <summary>
		/// Accepts 0 to 60 inclusive, and IsValidSecond reuses this same range.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		bool IsValidMinute(int value)
		{
			int result;
			bool flag = value >= 0 && value <= 60;
			if (flag)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return result != 0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		bool IsValidSecond(int value)
		{
			return this.IsValidMinute(value);
		}

		/// <summary>
		/// Returns/sets the path and/or location of the license file. Setting a non-empty name at run time opens the file.
		/// </summary>
		[CategoryAttribute("Protection PLUS"), DescriptionAttribute("Returns/sets the path and/or location of the license file."), DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
		public String LFName
		{
			get
			{
				return this.m_fileName;
			}
			set
			{
				// The name is stored before opening, so Open reads the new name. An empty value is
				// stored without closing the file already open. At design time no file is opened.
				this.m_fileName = value;
				bool flag = value == "";
				if (!flag)
				{
					bool flag2 = !base.DesignMode;
					if (flag2)
					{
						this.CheckError(this.Open(true));
					}
				}
			}
		}

		/// <summary>
		/// Returns the value stored in the File Checksum field in the license file.
		/// </summary>
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden), BrowsableAttribute (false)]
		public unsafe int LFChecksum
		{
			get
			{
				int* ptr = (int*)Module1.@new(4u);
				this.CheckError(this.GetVar(14, ptr));
				int result = *ptr;
				Module1.delete((void*)ptr);
				return result;
			}
		}

		/// <summary>
		/// Returns/sets the type of license file to use when the license file is opened.
		/// </summary>
		[CategoryAttribute("Protection PLUS"), DescriptionAttribute("Returns/sets type of license file"), DefaultValueAttribute (1)]
		public SKLFTYPES LFType
		{
			get
			{
				return this.m_type;
			}
			set
			{
				this.m_type = value;
			}
		}

		/// <summary>
		/// Returns/sets the flags used to open the license file.
		/// </summary>
		[CategoryAttribute("Protection PLUS"), DescriptionAttribute("Returns/sets the flags used to open the license file."), DefaultValueAttribute (0)]
		public SKLFOPENFLAGS LFOpenFlags
		{
			get
			{
				int openFlags = this.m_openFlags;
				return (SKLFOPENFLAGS)openFlags;
			}
			set
			{
				this.m_openFlags = (int)value;
			}
		}

		/// <summary>
		/// Returns/sets the password used to open the license file.
		/// </summary>
		[CategoryAttribute("Protection PLUS"), DescriptionAttribute("Returns/sets the password used to open the license file."), DefaultValueAttribute ("")]
		public String LFPassword
		{
			get
			{
				return this.m_password;
			}
			set
			{
				this.m_password = value;
			}
		}

		/// <summary>
		/// This property returns the last error number set by another method.
		/// </summary>
		[BrowsableAttribute (false), DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
		public int LastErrorNumber
		{
			get
			{
				return this.m_lastError;
			}
		}

		/// <summary>
		/// This property returns the active handle for the license file. This handle is used by all methods.
		/// </summary>
		[BrowsableAttribute (false), DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
		public int LFHandle
		{
			get
			{
				return this.m_handle;
			}
		}

		/// <summary>
		/// Returns TRUE if the license file has been successfully loaded.
		/// </summary>
		[BrowsableAttribute (false), DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
		public bool IsLFOpen
		{
			get
			{
				bool result;
				bool flag = this.m_handle != 0;
				if (flag)
				{
					result = true;
				}
				else
				{
					result = false;
				}
				return result;
			}
		}

		/// <summary>
		/// Returns the number of days left as reported by the license file, or 0 if it cannot be determined.
		/// </summary>
		[BrowsableAttribute (false), DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
		public unsafe int DaysLeft
		{
			get
			{
				int* ptr = (int*)Module1.@new(4u);
				int num = this.CheckError(Module1.pp_daysleft(this.m_handle, ptr));
				bool flag = num != 1;
				if (flag)
				{
					*ptr = 0;
				}
				num = *ptr;
				Module1.delete((void*)ptr);
				return num;
			}
		}

		/// <summary>
		/// Returns/sets the value stored in the Expiration Count field in the license file.  Checked when ExpireMode='E'.
		/// </summary>
		[BrowsableAttribute (false), CategoryAttribute("Protection PLUS"), DefaultValueAttribute (0), DescriptionAttribute("Returns/sets the value stored in the Expiration Count field in the license file.  Checked when ExpireMode='E'.")]
		public unsafe int ExecutionCount
		{
			get
			{
				int* ptr = (int*)Module1.@new(4u);
				this.CheckError(this.GetVar(2, ptr));
				int result = *ptr;
				Module1.delete((void*)ptr);
				return result;
			}
			set
			{
					// Every write that can affect expiry clears the execution-timer flag and
					// re-runs the status check, so the events reflect the new value at once.
					this.CheckError(this.SetVar(2, value));
					this.m_execTimerExpired = 0;
					this.CheckStatus();
			}
		}

		/// <summary>
		/// Returns/sets the value stored in the Expiration Limit field in the license file.  Checked when ExpireMode='E'.
		/// </summary>
		[BrowsableAttribute (false), CategoryAttribute("Protection PLUS"), DefaultValueAttribute (0), DescriptionAttribute("Returns/sets the value stored in the Expiration Limit field in the license file.  Checked when ExpireMode='E'.")]
		public int ExecutionsAllowed
		{
			set
			{
					this.CheckError(this.SetVar(3, value));
					this.m_execTimerExpired = 0;
					this.CheckStatus();
			}
		}

		/// <summary>
		/// Returns/sets the number of minutes the application should run before indicating expiration.
		/// </summary>
		[BrowsableAttribute (false), CategoryAttribute("Protection PLUS"), DescriptionAttribute("Returns/sets the number of minutes the application should run before indicating expiration."), DefaultValueAttribute (0)]
		public int ExecutionTimeAllowed
		{
			get
			{
				return this.m_execTime;
			}
			set
			{
				this.m_execTime = value;
				this.m_execTimerExpired = 0;
				// The execution timer is created only once per instance. Later changes to the
				// minute count are picked up by the existing timer's callback, which compares
				// against m_execTime.
				bool flag = !base.DesignMode && !this.m_ExecTimerInit;
				if (flag)
				{
					this.SetExecTimer();
					this.m_ExecTimerInit = true;
				}
			}
		}

		/// <summary>
		/// Returns/sets the value stored in the Hard Expiration Date field in the license file.  Date is formatted using the Date Format property.
		/// </summary>
		[BrowsableAttribute (false), CategoryAttribute("Protection PLUS"), DescriptionAttribute("Returns/sets the value stored in the Hard Expiration Date field in the license file.  Date is formatted using the Date Format property."), DefaultValueAttribute ("0/0/0")]
		public unsafe String ExpireDateHard
		{
			set
			{
				SByte* ptr = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(value).ToPointer();
				int num = this.CheckError(this.SetVarDate(2, ptr));
				this.m_execTimerExpired = 0;
				System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr));
				this.CheckStatus();
			}
		}

		/// <summary>
		/// Returns/sets the value stored in the Soft Expiration Date field in the license file.  Date is formatted using the Date Format property.
		/// </summary>
		[BrowsableAttribute (false), DefaultValueAttribute ("0/0/0"), DescriptionAttribute("Returns/sets the value stored in the Soft Expiration Date field in the license file.  Date is formatted using the Date Format property."), CategoryAttribute("Protection PLUS")]
		public unsafe String ExpireDateSoft
		{
			set
			{
				SByte* ptr = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(value).ToPointer();
				int num = this.CheckError(this.SetVarDate(1, ptr));
				this.m_execTimerExpired = 0;
				this.CheckStatus();
				System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr));
			}
		}

		/// <summary>
		/// Returns/sets the expiration mode the software executes under.
		/// Accepted values are "D", "E", "N", "P" and "S"; any other value sets error 14.
		/// </summary>
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden), BrowsableAttribute (false)]
		public unsafe String ExpireMode
		{
			set
			{
				// An empty value is ignored without setting an error. Only the first character is
				// kept and it is upper-cased, so "demo" is stored as "D".
				bool flag = value.Length > 0;
				if (flag)
				{
					value = value.ToUpper();
					SByte* ptr = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(value).ToPointer();
					// Truncating the ANSI buffer after the first character sends a one-character
					// string to the library.
					ptr[1] = 0;
					int mode = (int)ptr[0];
					bool isValidMode = mode == 68 || mode == 69 || mode == 78 || mode == 80 || mode == 83;
					if (isValidMode)
					{
						this.CheckError(this.SetVar(9, ptr));
						this.m_execTimerExpired = 0;
						this.CheckStatus();
					}
					else
					{
						this.CheckError(14);
					}
					System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr));
				}
			}
		}

		/// <summary>
		/// Returns/sets whether to use the EZTrial algorithm.
		/// </summary>
		[CategoryAttribute("Protection PLUS"), DescriptionAttribute("Returns/sets whether to use the EZTrial algorithm."), DefaultValueAttribute (0)]
		public bool EZTrial
		{
			get
			{
				return this.m_ezTrial;
			}
			set
			{
				this.m_ezTrial = value;
			}
		}

		/// <summary>
		/// Returns/sets the value stored in the Installation Limit field in the license file. 
		/// </summary>
		[DefaultValueAttribute (0), CategoryAttribute("Protection PLUS"), BrowsableAttribute (false), DescriptionAttribute("Returns/sets the value stored in the Installation Limit field in the license file.")]
		public int InstallsAllowed
		{
			set
			{
				this.CheckError(this.SetVar(7, value));
				this.m_execTimerExpired = 0;
				this.CheckStatus();
			}
		}

		/// <summary>
		/// Returns/sets the value stored in the Installation Count field in the license file.
		/// </summary>
		[BrowsableAttribute (false), DescriptionAttribute("Returns/sets the value stored in the Installation Count field in the license file."), DefaultValueAttribute (0), CategoryAttribute("Protection PLUS")]
		public int InstallCount
		{
			set
			{
				this.CheckError(this.SetVar(6, value));
				this.m_execTimerExpired = 0;
				this.CheckStatus();
			}
		}
 
		/// <summary>
		/// Returns TRUE if the license library reports that the system clock has been turned back.
		/// </summary>
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden), BrowsableAttribute (false)]
		public bool IsClockTurnedBack
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				// Any result other than 1 from the library, including a failure with no file open,
				// is reported as clock turned back.
				int num = Module1.pp_valdate(this.m_handle);
				int result;
				bool flag = num == 1;
				if (flag)
				{
					result = 0;
				}
				else
				{
					result = 1;
				}
				return result != 0;
			}
		}

		/// <summary>
		/// Returns TRUE if the ExpireMode value is "D", "E" or "S".
		/// </summary>
		[BrowsableAttribute (false), DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
		public bool IsDemo
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				String expireMode = this.ExpireMode;
				int num = (int)expireMode[0];
				bool isDemo = num == 68 || num == 69 || num == 83;
				return isDemo;
			}
		}

		/// <summary>
		/// Returns TRUE when the execution timer has expired or the current license status check reports expiration.
		/// </summary>
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden), BrowsableAttribute (false)]
		public bool IsExpired
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				int num;
				// Once the execution timer has expired this stays true without asking the library,
				// until a setter clears the flag.
				bool flag = this.m_execTimerExpired != 0;
				if (flag)
				{
					num = 1;
				}
				else
				{
					bool flag2 = this.CheckStatus() != 0;
					if (flag2)
					{
						num = 1;
					}
					else
					{
						num = 0;
					}
				}
				return num != 0;
			}
		}

		/// <summary>
		/// Returns/sets the value stored in the Last Used Date field in the license file.  Date is formatted using the Date Format property.
		/// </summary>
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden), BrowsableAttribute (false), CategoryAttribute("Protection PLUS"), DescriptionAttribute("Returns/sets the value stored in the Last Used Date field in the license file.  Date is formatted using the Date Format property."), DefaultValueAttribute ("0/0/0")]
		public unsafe String LastUsedDate
		{
			set
			{
				value = value.Trim();
				SByte* ptr = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(value).ToPointer();
				int num = this.CheckError(this.SetVarDate(3, ptr));
				this.m_execTimerExpired = 0;
				this.CheckStatus();
				System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr));
			}
		}

		/// <summary>
		/// Returns/sets the value stored in the Last Used Time field in the license file.  If UseLastUsedTime property is FALSE then 00:00:00 is used.
		/// </summary>
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden), BrowsableAttribute (false), DefaultValueAttribute ("00:00:00"), DescriptionAttribute("Returns/sets the value stored in the Last Used Time field in the license file.  If UseLastUsedTime property is FALSE then 00:00:00 is used."), CategoryAttribute("Protection PLUS")]
		public unsafe String LastUsedTime
		{
			set
			{
				SByte* ptr = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(value).ToPointer();
				int num = this.CheckError(this.SetVarTime(4, ptr));
				this.m_execTimerExpired = 0;
				this.CheckStatus();
				System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr));
			}
		}

		/// <summary>
		/// This property, Returns/sets whether or not to use the time when determining if the system clock has been turned back.
		/// </summary>
		[ DefaultValueAttribute (1), DescriptionAttribute("Returns/sets whether or not to use the time when determining if the system clock has been turned back."), CategoryAttribute("Protection PLUS")]
		public bool UseLastUsedTime
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				int num;
				bool bUseLastUsedTime = this.m_bUseLastUsedTime;
				if (bUseLastUsedTime)
				{
					num = 1;
				}
				else
				{
					num = 0;
				}
				return num != 0;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.m_bUseLastUsedTime = value;
				bool bUseLastUsedTime = this.m_bUseLastUsedTime;
				if (!bUseLastUsedTime)
				{
					// With time use off, the stored time is pinned to midnight so that only the
					// date counts.
					this.LastUsedTime = "12:00:00 AM";
				}
				this.m_execTimerExpired = 0;
				this.CheckStatus();
			}
		}

		/// <summary>
		/// Returns/sets the format of the date properties of this component
		/// </summary>
		[CategoryAttribute("Protection PLUS"), DescriptionAttribute("Returns/sets the format of the date properties of this component")]
		public unsafe String DateFormat
		{
			get
			{
				return new string(this.m_dateFormat);
			}
		}

		/// <summary>
		/// Returns the number of workstations allowed to be licensed.  This is the same value as the UsersAllowed property.
		/// </summary>
		[CategoryAttribute("Protection PLUS"), DescriptionAttribute("Returns the number of workstations allowed to be licensed.  This is the same value as the UsersAllowed property."), DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden), BrowsableAttribute (false)]
		public int FloatingUsersAllowed
		{
			get
			{
				return this.UsersAllowed;
			}
			set
			{
				this.UsersAllowed = value;
			}
		}

		/// <summary>
		/// Returns the number of floating users in use, derived by subtracting the available semaphore count from the number of users allowed. Never less than 0.
		/// </summary>
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden), BrowsableAttribute (false)]
		public int FloatingUsersCount
		{
			get
			{
				int num = this.SemAvail;
				int num2 = this.UsersAllowed;
				// Clamped at zero because SemAvail returns 0 on failure, which would otherwise
				// report every allowed user as in use. Example: 5 allowed and 2 available gives 3.
				int num3 = num2 - num;
				bool flag = num3 < 0;
				if (flag)
				{
					num3 = 0;
				}
				return num3;
			}
		}

		/// <summary>
		/// This property returns or sets the value stored in the LAN Limit field in the license file.
		/// This value is also equal to the FloatingUsersAllowed property.
		/// </summary>
		[BrowsableAttribute (false), DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden), DescriptionAttribute("Returns/sets the value stored in the LAN Limit field in the license file.  This is the same value as the FloatingUsersAllowed property.")]
		public unsafe int UsersAllowed
		{
			get
			{
				int* ptr = (int*)Module1.@new(4u);
				this.CheckError(this.GetVar(5, ptr));
				int result = *ptr;
				Module1.delete((void*)ptr);
				return result;
			}
			set
			{
				this.CheckError(this.SetVar(5, value));
				this.m_execTimerExpired = 0;
				this.CheckStatus();
			}
		}

		/// <summary>
		/// Returns the number of semaphores available, or 0 if the count cannot be read.
		/// </summary>
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden), BrowsableAttribute (false)]
		public unsafe int SemAvail
		{
			get
			{
				int* ptr = (int*)Module1.@new(4u);
				SByte* ptr2 = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(this.m_semPath).ToPointer();
				SByte* ptr3 = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(this.m_semPrefix).ToPointer();
				// Path and prefix are marshalled on every read, so changes to SemPath and
				// SemPrefix take effect at once.
				int num = this.CheckError(Module1.pp_semcount(this.m_handle, (int)this.m_semType, ptr2, ptr3, ptr));
				int result = *ptr;
				Module1.delete((void*)ptr);
				System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr2));
				System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr3));
				// The out value is replaced with 0 on any result other than 1.
				bool flag = num != 1;
				if (flag)
				{
					result = 0;
				}
				return result;
			}
		}

		/// <summary>
		/// This property, returns the amount of semaphores in use.
		/// </summary>
		[BrowsableAttribute (false), DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
		public unsafe int SemUsed
		{
			get
			{
				int* ptr = (int*)Module1.@new(4u);
				SByte* ptr2 = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(this.m_semPath).ToPointer();
				SByte* ptr3 = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(this.m_semPrefix).ToPointer();
				int num = this.CheckError(Module1.pp_semused(this.m_handle, (int)this.m_semType, ptr2, ptr3, ptr));
				int result = *ptr;
				Module1.delete((void*)ptr);
				System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr2));
				System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr3));
				bool flag = num != 1;
				if (flag)
				{
					result = 0;
				}
				return result;
			}
		}

		/// <summary>
		/// Returns/sets the path of the physical location on the network for the semaphore files. A trailing backslash is appended when missing.
		/// </summary>
		[CategoryAttribute("Protection PLUS"), DefaultValueAttribute (""), DescriptionAttribute("Returns/sets the path of the physical location on the network for the semaphore files.")]
		public String SemPath
		{
			get
			{
				return this.m_semPath;
			}
			set
			{
				this.m_semPath = value;
				int length = this.m_semPath.Length;
				// Only a non-empty path gets the separator appended. Example: "F:\\sem" becomes
				// "F:\\sem\\" and an empty path stays empty.
				bool flag = length > 0 && this.m_semPath[length - 1] != Convert.ToChar("\\");
				if (flag)
				{
					this.m_semPath = this.m_semPath + "\\";
				}
			}
		}

		/// <summary>
		/// Returns/sets the first part of the filename used in the semaphore files.  The prefix must be 4 characters or less.
		/// </summary>
		[DefaultValueAttribute ("SEMA"), DescriptionAttribute("Returns/sets the first part of the filename used in the semaphore files.  The prefix must be 4 characters or less."), CategoryAttribute("Protection PLUS")]
		public String SemPrefix
		{
			get
			{
				return this.m_semPrefix;
			}
			set
			{
				this.m_semPrefix = value;
			}
		}

		/// <summary>
		/// This property returns or sets the semaphore file locking type.
		/// Currently only type FILE is valid.
		/// </summary>
		[CategoryAttribute("Protection PLUS"), DefaultValueAttribute (0), DescriptionAttribute("Returns/sets the semaphore file locking type. Currently only type FILE is valid.")]
		public SKSEMTYPES SemType
		{
			get
			{
				return this.m_semType;
			}
			set
			{
				SKSEMTYPES skSEMTYPES = value;
				// Only SEMFILE is stored. Any other type leaves the current type unchanged and
				// sets error 14.
				if (skSEMTYPES == SKSEMTYPES.SEMFILE)
				{
					this.m_semType = value;
				}
				else if (skSEMTYPES == SKSEMTYPES.SEMTCPIP)
				{
					this.CheckError(14);
				}
				else
				{
					this.CheckError(14);
				}
			}
		}

		/// <summary>
		/// Returns/sets the number of users counted against the number of users allowed in the license file.
		/// </summary>
		[BrowsableAttribute (false), DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
		public unsafe int UsersCount
		{
			get
			{
				int* ptr = (int*)Module1.@new(4u);
				int num;
				int num2 = this.CheckError(this.GetVar(4, ptr));
				num = *ptr;
				Module1.delete((void*)ptr);
				return num;
			}
			set
			{
				this.CheckError(this.SetVar(4, value));
				this.m_execTimerExpired = 0;
				this.CheckStatus();
			}
		}

		/// <summary>
		/// A user defined address value that you can store within the license file.
		/// </summary>
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden), BrowsableAttribute (false)]
		public unsafe String RegAddress1
		{
			set
			{
				SByte* ptr = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(value).ToPointer();
				this.CheckError(this.SetVar(3, ptr));
				System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr));
			}
		}

		/// <summary>
		/// A user defined address value that you can store within the license file.
		/// </summary>
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden), BrowsableAttribute (false)]
		public unsafe String RegAddress2
		{
			set
			{
				SByte* ptr = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(value).ToPointer();
				this.CheckError(this.SetVar(4, ptr));
				System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr));
			}
		}

		/// <summary>
		/// A user defined address value that you can store within the license file.
		/// </summary>
		[BrowsableAttribute (false), DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
		public unsafe String RegAddress3
		{
			set
			{
				SByte* ptr = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(value).ToPointer();
				this.CheckError(this.SetVar(5, ptr));
				System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr));
			}
		}

		/// <summary>
		/// A user defined company value that you can store within the license file.
		/// </summary>
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden), BrowsableAttribute (false)]
		public unsafe String RegCompany
		{
			set
			{
				SByte* ptr = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(value).ToPointer();
				this.CheckError(this.SetVar(1, ptr));
				System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr));
			}
		}

		/// <summary>
		/// A user defined phone number value that you can store within the license file.
		/// </summary>
		[BrowsableAttribute (false), DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
		public unsafe String RegPhone1
		{
			set
			{
				SByte* ptr = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(value).ToPointer();
				this.CheckError(this.SetVar(6, ptr));
				System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr));
			}
		}

		/// <summary>
		/// A user defined phone number value that you can store within the license file.
		/// </summary>
		[BrowsableAttribute (false), DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
		public unsafe String RegPhone2
		{
			set
			{
				SByte* ptr = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(value).ToPointer();
				this.CheckError(this.SetVar(7, ptr));
				System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr));
			}
		}

		/// <summary>
		/// A user defined user name value that you can store within the license file.
		/// </summary>
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden), BrowsableAttribute (false)]
		public unsafe String RegUser
		{
			set
			{
				SByte* ptr = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(value).ToPointer();
				this.CheckError(this.SetVar(2, ptr));
				System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr));
			}

		}

		/// <summary>
		/// A numeric serial number stored within the license file.
		/// </summary>
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden), BrowsableAttribute (false)]
		public int SerialNum
		{
			set
			{
				this.CheckError(this.SetVar(1, value));
			}
		}

		/// <summary>
		/// An alpha-numeric serial value stored within the license file.
		/// </summary>
		[BrowsableAttribute (false), DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
		public unsafe String SerialText
		{
			set
			{
				SByte* ptr = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(value).ToPointer();
				this.CheckError(this.SetVar(8, ptr));
				System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr));
			}
		}

		/// <summary>
		/// This property, returns or sets the seed used to randomize the RegKey2 value (if used) during the Trigger Code sessions.
		/// </summary>
		[ DefaultValueAttribute (123), DescriptionAttribute("Returns/sets the seed used to randomize the RegKey2 value (if used) during the Trigger Code sessions."), CategoryAttribute("Protection PLUS")]
		public int TCRegKey2Seed
		{
			set
			{
				this.m_tcRegKey2Seed = value;
				// The seed is always kept locally for the trigger methods. It is written to the
				// license file only in EZTrial mode at run time.
				bool flag = this.m_ezTrial && !base.DesignMode;
				if (flag)
				{
					this.CheckError(this.SetVar(25, value));
				}
			}
		}

		/// <summary>
		/// Returns/sets the seed used to randomize the Trigger Code during the Trigger Code sessions.
		/// </summary>
		[DefaultValueAttribute (400), CategoryAttribute("Protection PLUS"), DescriptionAttribute("Returns/sets the seed used to randomize the Trigger Code during the Trigger Code sessions.")]
		public int TCSeed
		{
			set
			{
				this.m_tcSeed = value;
				bool flag = this.m_ezTrial && !base.DesignMode;
				if (flag)
				{
					this.CheckError(this.SetVar(24, value));
				}
			}
		}

		/// <summary>
		/// This property, returns the trigger code session number.
		/// </summary>
		[BrowsableAttribute (false)]
		public int TCSessionCode
		{
			get
			{
				return Module1.pp_cenum();
			}
		}

		/// <summary>
		/// Returns/sets whether to enable or disable the EZ Trigger features of PPP.
		/// Set this property to True if you want to use the
		/// default Trigger Code processing engine supplied by PPP.
		/// Set this property to False if you want to process your Trigger
		/// Codes manually.
		/// </summary>
		[ DefaultValueAttribute (0), DescriptionAttribute("Returns/sets whether to enable or disable the EZ Trigger features of PPP.  Set this property to True if you want to use the default Trigger Code processing engine. Set this property to False if you want to process your Trigger Codes manually."), CategoryAttribute("Protection PLUS")]
		public bool UseEZTrigger
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_bUseEZTrigger;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.m_bUseEZTrigger = value;
			}
		}

		/// <summary>
		/// Returns/sets which Computer ID algorithms are used during the optional Copy Protection tests.
		/// </summary>
		[DefaultValueAttribute (1), DescriptionAttribute("Returns/sets which Computer ID algorithms are used during the optional Copy Protection tests."), CategoryAttribute("Protection PLUS")]
		public int CPAlgorithm
		{
			set
			{
				this.m_cpAlgorithm = value;
				bool flag = this.m_ezTrial && !base.DesignMode;
				if (flag)
				{
					this.CheckError(this.SetVar(20, value));
				}
			}
		}

		/// <summary>
		/// This property, returns or sets the drive letter used in the algorithm that generates the Computer ID Number.
		/// </summary>
		[CategoryAttribute("Protection PLUS"), DescriptionAttribute("Returns/sets the drive letter used in the algorithm that generates the Computer ID Number."), DefaultValueAttribute ("C")]
		public unsafe String CPAlgorithmDrive
		{
			set
			{
				bool flag = this.m_ezTrial && !base.DesignMode;
				if (flag)
				{
					// Only the first character is sent, upper-cased, so "d:\\" is sent as "D".
					SByte* ptr = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(value).ToPointer();
					*ptr = (SByte)Module1.toupper((SByte)(*ptr));
					ptr[1] = 0;
					this.CheckError(this.SetVar(20, ptr));
					System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr));
				}
				this.m_cpDrive = value;
			}
		}

		/// <summary>
		/// This property, returns or sets the file name used in the algorithm that generates the Computer ID Number.
		/// </summary>
		[DescriptionAttribute("Returns/sets the file name used in the algorithm that generates the Computer ID Number."), CategoryAttribute("Protection PLUS"), DefaultValueAttribute ("")]
		public unsafe String CPAlgorithmFile
		{
			set
			{
				SByte* ptr = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(value).ToPointer();
				bool flag = this.m_ezTrial && !base.DesignMode;
				if (flag)
				{
					this.CheckError(this.SetVar(31, ptr));
				}
				this.m_cpFile = value;
				System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr));
			}
		}

		/// <summary>
		/// This property, returns or sets various flags that tell the copy protection check method how it should operate. They are combined with the action passed to CPCheck.
		/// </summary>
		[DefaultValueAttribute (0), DescriptionAttribute("Returns/sets varias flags that tell the copy protection check method how it should operate."), CategoryAttribute("Protection PLUS")]
		public int CPFlags
		{
			get
			{
				return this.m_cpFlags;
			}
			set
			{
				this.m_cpFlags = value;
			}
		}

		/// <summary>
		/// This property, returns or sets a value that defines how strict the Copy Protection algorithm tests are performed.
		/// </summary>
		[ DefaultValueAttribute (100), CategoryAttribute("Protection PLUS"), DescriptionAttribute("Returns/sets a value that defines how strict the Copy Protection algorithm tests are performed.")]
		public int CPTolerance
		{
			get
			{
				return this.m_cpTolerance;
			}
			set
			{
				this.m_cpTolerance = value;
			}
		}

		/// <summary>
		/// Returns/set if the control is enabled. Enabling the control reopens the license file.
		/// </summary>
		[DefaultValueAttribute (1), CategoryAttribute("Protection PLUS"), DescriptionAttribute("Returns/set if the control is enabled."), DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
		public bool Enabled
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_bEnabled;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				// Disabling only stops events and keeps the file open. Enabling reopens it, which
				// also raises a forced StatusChanged.
				this.m_bEnabled = value;
				bool bEnabled = this.m_bEnabled;
				if (bEnabled)
				{
					this.CheckError(this.Open(true));
				}
			}
		}

		/// <summary>
		/// The interval in seconds of the internal status checks. Values between 1 and 9 are raised to 10; 0 stops the checks.
		/// </summary>
		[CategoryAttribute("Protection PLUS"), DescriptionAttribute("Returns/sets the time interval in Seconds that the control performs its internal checks."), DefaultValueAttribute (300)]
		public int StatusChkInterval
		{
			get
			{
				return this.m_statusChkInterval;
			}
			set
			{
				// Example: 5 is stored as 10, while 0 stops the timer and a negative value is
				// stored as given.
				bool flag = value < 10 && value > 0;
				if (flag)
				{
					this.m_statusChkInterval = 10;
				}
				else
				{
					this.m_statusChkInterval = value;
				}
				bool flag2 = !base.DesignMode;
				if (flag2)
				{
					this.SetStatusTimer(this.m_statusChkInterval);
				}
			}
		}

		/// <summary>
		/// Opens an EZTrial session directly. On success it records the file name, password and
		/// handle; on failure the handle is zeroed without closing any file that was open.
		/// </summary>
		public unsafe int EZTrial2(int hwnd, String FileName, String Password, int Flags)
		{
			int* ptr = (int*)Module1.@new(4u);
			int* ptr2 = (int*)Module1.@new(4u);
			SByte* ptr3 = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(FileName).ToPointer();
			SByte* ptr4 = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(Password).ToPointer();
			// The window handle is narrowed to 16 bits for the library call.
			int num = Module1.pp_eztrial2((ushort)hwnd, ptr3, ptr4, Flags, ptr, ptr2);
			bool flag = num != 1;
			if (flag)
			{
				this.CheckError(*ptr);
				this.m_handle = 0;
			}
			else
			{
				this.m_fileName = FileName;
				this.m_password = Password;
				this.m_handle = *ptr2;
			}
			Module1.delete((void*)ptr2);
			Module1.delete((void*)ptr);
			System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr3));
			System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr4));
			return num;
		}

		/// <summary>
		/// Copies the open license file to a new file of the given type. The current license file stays open.
		/// </summary>
		public unsafe int LFCopy(String filename, SKLFTYPES type)
		{
			SByte* ptr = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(filename).ToPointer();
			int num = this.CheckError(Module1.pp_lfcopy(this.m_handle, ptr, (int)type));
			System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr));
			return num;
		}

		/// <summary>
		/// Deletes the license file specified in the arguments.
		/// </summary>
		public unsafe int LFDelete(String filename, int flags, SKLFTYPES type, String password)
		{
			SByte* ptr = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(filename).ToPointer();
			SByte* ptr2 = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(password).ToPointer();
			int num = this.CheckError(Module1.pp_lfdelete(ptr, flags, (int)type, ptr2));
			System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr));
			System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr2));
			return num;
		}

		/// <summary>
		/// Locks the license file for manipulation of the license file information.
		/// </summary>
		public int LFLock()
		{
			int result = this.CheckError(Module1.pp_lflock(this.m_handle));
			return result;
		}

		/// <summary>
		/// Unlocks the license file. This method is the complement of the LFLock method.
		/// </summary>
		public int LFUnlock()
		{
			int result = this.CheckError(Module1.pp_lfunlock(this.m_handle));
			return result;
		}

		/// <summary>
		/// Debugging aid that passes a number to the license library and returns its answer.
		/// </summary>
		public int LibTest(int number)
		{
			int result = Module1.pp_libtest(number);
			return result;
		}

		/// <summary>
		/// Calculates the next date a payment is due from the given date and the DOP argument, and returns it formatted with the Date Format property.
		/// </summary>
		public unsafe String NextPaymentDate(String date, int dop)
		{
			int* ptr = (int*)Module1.@new(4u);
			int* ptr2 = (int*)Module1.@new(4u);
			int* ptr3 = (int*)Module1.@new(4u);
			int num = 0;
			int num2 = 0;
			int num3 = 0;
			SByte* ptr4 = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(date).ToPointer();
			// The date is parsed with the current format. The due date is computed in place
			// through the three buffers and then formatted back into the input buffer, whose size
			// is the length of the input date.
			this.StringToDate(ptr4, this.m_dateFormat, ref num3, ref num2, ref num);
			*ptr = num3;
			*ptr2 = num2;
			*ptr3 = num;
			Module1.pp_npdate(ptr2, ptr3, ptr, dop);
			int num4 = this.CheckError(this.GetFormattedDate(*ptr, *ptr2, *ptr3, ptr4));
			String result = new string(ptr4);
			Module1.delete((void*)ptr);
			Module1.delete((void*)ptr2);
			Module1.delete((void*)ptr3);
			System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr4));
			return result;
		}

		/// <summary>
		/// Updates the last used information and resets it at the same time.
		/// </summary>
		public int ResetLastUsedInfo()
		{
			int result = this.UpdateLastUsedDate(1);
			return result;
		}

		/// <summary>
		/// Updates the Last Used Date and Last Used Time values in the license file.
		/// </summary>
		public int UpdateLastUsedInfo()
		{
			int result = this.UpdateLastUsedDate(0);
			return result;
		}

		/// <summary>
		/// Displays the EZ Trigger dialog for the current license file. Requires UseEZTrigger to be TRUE.
		/// </summary>
		public unsafe int ShowEZTriggerDlg(int hwnd, ref int errorcode)
		{
			int num;
			if (m_bUseEZTrigger)
			{
				int* ptr = (int*)Module1.@new(4u);
				String lfname = this.LFName;
				String lfpassword = this.LFPassword;
				SByte* ptr2 = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(lfname).ToPointer();
				SByte* ptr3 = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(lfpassword).ToPointer();
				num = Module1.pp_eztrig1(hwnd, ptr2, ptr3, ptr);
				errorcode = *ptr;
				Module1.delete((void*)ptr);
				System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr2));
				System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr3));
				// Code 22 is treated the same as success.
				bool flag = num == 22;
				if (flag)
				{
					num = 1;
				}
				bool flag2 = num == 1;
				if (flag2)
				{
					bool bEnabled = this.m_bEnabled;
					if (bEnabled)
					{
						// On success StatusChanged is raised directly and again by the forced
						// check that follows.
						this.raise_StatusChanged(this.m_startup);
					}
					this.CheckStatus(false, true, true);
				}
				else if (num == 69 || num == 70)
				{
					this.raise_Trigger(0, 0);
				}
				else
				{
					this.CheckError(errorcode);
				}
			}
			else
			{
				this.CheckError(14);
				num = 0;
			}
			return num;
		}

		/// <summary>
		/// This method displays a standard trigger code dialog.
		/// </summary>
		public unsafe int ShowTriggerDlg(int hwnd, int flags, string labels, ref int tcvalue, ref int tcdata)
		{
			int* tcvalue2 = (int*)Module1.@new(4u);
			int* tcdata2 = (int*)Module1.@new(4u);
			SByte* labels2 = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(labels).ToPointer();
			int sessionCode = this.TCSessionCode;
			int computerID = this.CPCompNo;
			int seed = this.m_tcSeed;
			int regkey2Seed = this.m_tcRegKey2Seed;
			if (m_bUseEZTrigger)
			{
				// Bit 1 is added to the caller's flags whenever EZ Trigger mode is on.
				flags |= 1;
			}
			int num = Module1.pp_eztrig1dlg(hwnd, this.m_handle, flags, labels2, sessionCode, computerID, seed, regkey2Seed, tcvalue2, tcdata2);
			if (num == 22)
			{
				num = 1;
			}
			// The outputs are copied back whatever the result.
			tcvalue = *tcvalue2;
			tcdata = *tcdata2;
			if (num == 1)
			{
				raise_Trigger(*tcvalue2, *tcdata2);
				CheckStatus(false, true, true);
			}
			else
			{
				// A result of 0 raises nothing and sets no error.
				if (num != 0)
				{
					if (num == 69)
					{
						raise_Trigger(0, 0);
					}
					else
					{
						CheckError(num);
					}
				}
			}
			Module1.delete((void*)tcvalue2);
			Module1.delete((void*)tcdata2);
			System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)labels2));
			return num;
		}

		/// <summary>
		/// This method processes a Trigger Code value based on the information passed in and raises the Trigger event with the result.
		/// When UseEZTrigger is TRUE the code is applied to the open license file; otherwise it is only decoded.
		/// </summary>
		public unsafe int TCode(int regkey1, int regkey2, int session, int compno, ref int tcdata)
		{
			int* ptr = (int*)Module1.@new(4u);
			int* ptr2 = (int*)Module1.@new(4u);
			int num2 = this.m_tcSeed;
			int seed = this.m_tcRegKey2Seed;
			// A compno of 0 means the current computer's ID.
			bool flag = compno == 0;
			int num4;
			if (flag)
			{
				num4 = this.CPCompNo;
			}
			else
			{
				num4 = compno;
			}
			int num3 = 0;
			bool bUseEZTrigger = this.m_bUseEZTrigger;
			if (bUseEZTrigger)
			{
				// In EZ Trigger mode the library applies the code to the file. Otherwise the code
				// and its data are only decoded, and num3 stays 0.
				num3 = Module1.pp_eztrig1ex(this.m_handle, regkey1, regkey2, 0, session, num4, num2, seed, ptr, ptr2);
			}
			else
			{
				*ptr = Module1.pp_tcode(regkey1, session, num4, num2);
				*ptr2 = Module1.pp_ndecrypt(regkey2, seed);
			}
			// Result 70 forces the data to -1 and reports the Trigger event as zeros.
			bool flag2 = num3 == 70;
			if (flag2)
			{
				*ptr2 = -1;
			}
			tcdata = *ptr2;
			bool flag3 = *ptr == 0 || num3 == 70;
			if (flag3)
			{
				raise_Trigger(0, 0);
			}
			else
			{
				raise_Trigger(*ptr, *ptr2);
			}
			// Only a non-zero code re-checks the status.
			bool flag4 = *ptr != 0;
			if (flag4)
			{
				CheckStatus(false, true, true);
			}
			int result = *ptr;
			Module1.delete((void*)ptr);
			Module1.delete((void*)ptr2);
			return result;
		}

		/// <summary>
		/// Adds a Computer ID number to the license file. When id is 0 the current computer's ID is used.
		/// </summary>
		public int CPAdd(int flags, int id)
		{
			int num = id;
			bool flag = id == 0;
			if (flag)
			{
				num = this.CPCompNo;
			}
			int result = this.CheckError(Module1.pp_copyadd(this.m_handle, flags, num));
			return result;
		}

		/// <summary>
		/// Runs the copy protection check for the current computer and raises CPCheckFailed when it does not pass.
		/// </summary>
		public int CPCheck(int action)
		{
			int num = action;
			num |= this.m_cpFlags;
			int num2 = this.CPCompNo;
			int num3 = this.CheckError(Module1.pp_copycheck(this.m_handle, num, num2));
			bool flag = num3 != 1;
			if (flag)
			{
				raise_CPCheckFailed();
			}
			return num3;
		}

		/// <summary>
		/// Removes a Computer ID number from the license file. When id is 0 the current computer's ID is used.
		/// </summary>
		public int CPDelete(int id)
		{
			int num = id;
			bool flag = id == 0;
			if (flag)
			{
				num = this.CPCompNo;
			}
			int result = this.CheckError(Module1.pp_copydelete(this.m_handle, num));
			return result;
		}

		/// <summary>
		/// Performs a license transfer step using the given file. Step 1 runs without an open license file; step 2 uses the open license file.
		/// </summary>
		public unsafe int Transfer(int step, String filename)
		{
			SByte* ptr = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(filename).ToPointer();
			SByte* ptr2 = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(this.m_password).ToPointer();
			int cpcompno = this.CPCompNo;
			int handle = 0;
			int step2 = step;
			// A step other than 1 or 2 also passes a zero handle.
			bool flag = step2 != 1;
			if (!flag)
			{
				handle = 0;
			}
			else
			{
				bool flag2 = step2 == 2;
				if (flag2)
				{
					handle = this.m_handle;
				}
			}
			int num = this.CheckError(Module1.pp_transfer(handle, ptr, ptr2, cpcompno));
			bool flag3 = num == 1 && step == 2;
			if (flag3)
			{
				this.CheckStatus(false, true, true);
			}
			System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr));
			System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr2));
			return num;
		}

		/// <summary>
		/// Opens a semaphore of the type set in SemType, if none is open yet. See also SemClose and SemTest.
		/// </summary>
		public unsafe int SemOpen()
		{
			int* ptr = (int*)Module1.@new(4u);
			*ptr = this.m_semHandle;
			// When a semaphore is already held, this returns 1 without opening another.
			bool flag = this.m_semHandle == 0;
			int result;
			if (flag)
			{
				SByte* path = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(this.m_semPath).ToPointer();
				SByte* prefix = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(this.m_semPrefix).ToPointer();
				int num = Module1.pp_semopen(this.m_handle, (int)this.m_semType, path, prefix, ptr);
				// On result 23 no handle is stored and no error is recorded, but 23 is still
				// returned.
				bool flag2 = num != 23;
				if (flag2)
				{
					this.m_semHandle = *ptr;
					this.CheckError(num);
				}
				result = num;
				System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)path));
				System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)prefix));
			}
			else
			{
				result = 1;
			}
			Module1.delete((void*)ptr);
			return result;
		}

		/// <summary>
		/// Closes the semaphore opened by SemOpen. The handle is kept if the close fails, so it can
		/// be retried. Returns 1 when none is open.
		/// </summary>
		public int SemClose()
		{
			int result;
			bool flag = this.m_semHandle != 0;
			if (flag)
			{
				int num = this.CheckError(Module1.pp_semclose(this.m_semHandle));
				bool flag2 = num == 1;
				if (flag2)
				{
					this.m_semHandle = 0;
				}
				result = num;
			}
			else
			{
				result = 1;
			}
			return result;
		}

		/// <summary>
		/// Returns 0 without a library call when no semaphore is open.
		/// </summary>
		public int SemTest()
		{
			int result;
			bool flag = this.m_semHandle != 0;
			if (flag)
			{
				int num = this.CheckError(Module1.pp_semtest(this.m_semHandle));
				result = num;
			}
			else
			{
				result = 0;
			}
			return result;
		}

		/// <summary>
		/// Drops a status change noted while the control was disabled, so it is not delivered when
		/// the control is enabled again.
		/// </summary>
		public void ClearPendingStatusChange()
		{
			this.m_statusChgPending = false;
		}

		public void ForceStatusChanged()
		{
			this.CheckStatus(false, true, true);
		}

		/// <summary>
		/// This method performs a check only decryption, no license file changes occur. 
		/// The seed should be the same as the seed used to encrypt the number.
		/// </summary>
		public int NDecrypt(int number, int seed)
		{
			int result = Module1.pp_ndecrypt(number, seed);
			return result;
		}

		/// <summary>
		/// Encrypts a number with the given seed. The number must be in the range 0..16383; otherwise error 14 is set and 0 is returned.
		/// </summary>
		public int NEncrypt(int number, int seed)
		{
			int result;
			// The valid range is 14 bits, 0 to 16383.
			bool flag = number < 0 || number > 16383;
			if (flag)
			{
				this.CheckError(14);
				result = 0;
			}
			else
			{
				result = Module1.pp_nencrypt(number, seed);
			}
			return result;
		}

		/// <summary>
		/// Passes the given buffer to the license library's password routine and returns its result.
		/// </summary>
		public unsafe int Password(String buffer)
		{
			SByte* ptr = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(buffer).ToPointer();
			int result = Module1.pp_password(ptr);
			System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr));
			return result;
		}

		/// <summary>
		/// Returns true if the disk drive is a redirected network drive.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Redir(String drive)
		{
			SByte* ptr = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(drive).ToPointer();
			int num = Module1.pp_redir(ptr);
			System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr));
			int result;
			bool flag = num == 1;
			if (flag)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return result != 0;
		}

		/// <summary>
		/// Opens the URL given in "URL" through the license library.
		/// </summary>
		public unsafe int GotoURL(int hwnd, int flags, String URL)
		{
			SByte* ptr = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(URL).ToPointer();
			int num = this.CheckError(Module1.pp_gotourl(hwnd, this.m_handle, flags, ptr));
			System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr));
			return num;
		}

		/// <summary>
		/// Gets a date based field from the license file. Works in conjunction with the SetVarDate method.
		/// On failure all three values are set to 0.
		/// </summary>
		public unsafe int GetVarDate(SKGETVARDATE field, ref int month_hours, ref int day_minutes, ref int year_secs)
		{
			int* ptr = (int*)Module1.@new(4u);
			int* ptr2 = (int*)Module1.@new(4u);
			int* ptr3 = (int*)Module1.@new(4u);
			int result = this.CheckError(this.GetVar((int)field, ptr, ptr2, ptr3));
			month_hours = *ptr;
			day_minutes = *ptr2;
			year_secs = *ptr3;
			Module1.delete((void*)ptr);
			Module1.delete((void*)ptr2);
			Module1.delete((void*)ptr3);
			return result;
		}

		/// <summary>
		/// This method will set the character data items in the license file.
		/// </summary>
		public unsafe int SetVarChar(SKGETVARCHAR field, String value)
		{
			SByte* ptr = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(value).ToPointer();
			int result = this.CheckError(this.SetVar((int)field, ptr));
			System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr));
			return result;
		}

		/// <summary>
		/// This method will set the numeric data items in the license file.
		/// </summary>
		public int SetVarNum(SKGETVARNUM field, int value)
		{
			int result = this.SetVar((int)field, value);
			return result;
		}

		/// <summary>
		/// Returns the Computer ID number stored in the given slot of the license file.
		/// </summary>
		public unsafe int GetLicensedComputer(int slot)
		{
			int* ptr = (int*)Module1.@new(4u);
			this.CheckError(Module1.pp_copyget(this.m_handle, slot, ptr));
			int result = *ptr;
			Module1.delete((void*)ptr);
			return result;
		}

		public void SetLicensedComputer(int slot, int ID) 
		{
			int num;
			int licensedComputers = this.LicensedComputers;
			// A slot at or below the licensed-computer count is cleared first by deleting the ID
			// found there, and then the new ID is added.
			bool flag = slot <= licensedComputers;
			if (flag) 
			{
				num = GetLicensedComputer(slot);
				CheckError(Module1.pp_copydelete(m_handle, num));
			}
			CheckError(Module1.pp_copyadd(m_handle, 1, ID));
		}

		/// <summary>
		/// Sets one of the user date fields. The field value is 1-5.
		/// </summary>
		public unsafe void SetUserDate(int field, String date)
		{
			bool flag = field >= 1 && field <= 5;
			if (flag)
			{
				SByte* ptr = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(date).ToPointer();
				// User date fields 1 to 5 map to library fields 5 to 9. Example: field 2 maps to
				// 6.
				this.CheckError(this.SetVarDate(field + 5 - 1, ptr));
				System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr));
			}
			else
			{
				this.CheckError(14);
			}
		}

		/// <summary>
		/// Sets one of the user number fields. The field value is 1-5.
		/// </summary>
		public void SetUserNumber(int field, int number)
		{
			bool flag = field >= 1 && field <= 5;
			if (flag)
			{
				// User number fields 1 to 5 map to library fields 9 to 13.
				this.CheckError(this.SetVar(field + 9 - 1, number));
			}
			else
			{
				this.CheckError(14);
			}
		}

		/// <summary>
		/// Sets one of the user string fields. The field value is 1-10.
		/// </summary>
		public unsafe void SetUserString(int field, String value)
		{
			bool flag = field >= 1 && field <= 10;
			if (flag)
			{
				SByte* ptr = (SByte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(value).ToPointer();
				// User string fields 1 to 10 map to library fields 10 to 19.
				this.CheckError(this.SetVar(field + 10 - 1, ptr));
				System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)ptr));
			}
			else
			{
				this.CheckError(14);
			}
		}

		/// <summary>
		/// This method closes the currently opened license file and opens the same license again. 
		/// </summary>
		public void ReOpen()
		{
			this.CheckError(this.Open(true));
		}

		/// <summary>
		/// Runs once a minute and counts elapsed minutes in m_execTimerID. When the count equals
		/// m_execTime the timer is stopped, the counter is reset and TimerExpired is raised.
		/// </summary>
		void OnExecTimeEvent(object pSender, ElapsedEventArgs pArgs)
		{
			++m_execTimerID;
			bool flag = m_execTimerID == m_execTime;
			if (flag)
			{
				pExecTimer.Enabled = false;
				m_execTimerID = 0u;
				raise_TimerExpired();
				bool bEnabled = m_bEnabled;
				if (bEnabled)
				{
					raise_StatusChanged(m_startup);
				}
				raise_StatusChanged(m_startup);
			}
		}

		void OnStatusTimeEvent(object pSender, ElapsedEventArgs pArgs)
		{
			CheckStatus();
		}

		void SetExecTimer()
		{
			// Nothing is created when no time limit is set and no timer exists yet. Interval is
			// 60000 ms, one minute per tick.
			bool flag = !base.DesignMode && (m_execTime != 0 || pExecTimer != null);
			if (flag)
			{
				bool flag2 = m_execTime == 0;
				if (flag2)
				{
					pExecTimer.Stop();
					pExecTimer.Enabled = false;
				}
				pExecTimer = new System.Timers.Timer();
				pExecTimer.Interval = 60000.0;
				pExecTimer.Elapsed += new ElapsedEventHandler(this.OnExecTimeEvent);
				pExecTimer.Enabled = true;
				pExecTimer.Start();
			}
		}

		void SetStatusTimer(int seconds)
		{
			// A zero interval before any timer exists does nothing. A zero interval afterwards
			// stops the existing timer without disposing it.
			bool flag = seconds == 0 && !this.m_statusInit;
			if (!flag)
			{
				bool flag2 = seconds == 0 && this.m_statusInit;
				if (flag2)
				{
					this.pStatusTimer.Stop();
				}
				else
				{
					bool flag3 = !this.m_statusInit;
					if (flag3)
					{
						this.InitStatusTimer(seconds);
					}
					else
					{
						this.pStatusTimer.Enabled = false;
						this.pStatusTimer.Stop();
						// Seconds are converted to milliseconds. Example: 300 gives 300000.
						this.pStatusTimer.Interval = (double)(seconds * 1000);
						this.pStatusTimer.Enabled = true;
						this.pStatusTimer.Start();
					}
				}
			}
		}

		void InitStatusTimer(int seconds)
		{
			bool flag = !base.DesignMode;
			if (flag)
			{
				this.pStatusTimer = new System.Timers.Timer();
				this.pStatusTimer.Interval = (double)(seconds * 1000);
				this.pStatusTimer.Elapsed += new ElapsedEventHandler(this.OnStatusTimeEvent);
				this.pStatusTimer.Enabled = true;
				this.pStatusTimer.Start();
				this.m_statusInit = true;
			}
		}

		#pragma warning disable 0628
		protected unsafe override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
		{
			System.Reflection.Assembly assembly = null;
			System.Drawing.Graphics graphics = null;
			System.Drawing.Bitmap bitmap = null;
			bool flag = base.DesignMode;
			if (flag)
			{
				void* ptr = null;
				assembly = System.Reflection.Assembly.GetExecutingAssembly();
				graphics = pe.Graphics;
				// The design-time icon comes from resource 101 of this module. Its top-left pixel
				// colour is made transparent.
				ptr = (void*)Module1.LoadImageA((HINSTANCE__*)System.Runtime.InteropServices.Marshal.GetHINSTANCE(assembly.GetModules(false)[0]).ToPointer(), 101, 0u, 0, 0, 0u);
				bitmap = System.Drawing.Image.FromHbitmap(new System.IntPtr(ptr));
				System.Drawing.Color pixel = bitmap.GetPixel(0, 0);
				System.Drawing.Color transparentColor = pixel;
				bitmap.MakeTransparent(transparentColor);
				graphics.DrawImage(bitmap, 0, 0);
			}
		}

		#pragma warning restore 0628

		protected override void OnSizeChanged(EventArgs e)
		{
			// The control is always forced to 32 by 32 pixels.
			bool flag = base.Width > 32 || base.Width < 32;
			if (flag)
			{
				this.Width = 32;
			}
			bool flag2 = base.Height > 32 || base.Height < 32;
			if (flag2)
			{
				this.Height = 32;
			}
			base.Invalidate();
			base.OnSizeChanged(e);
		}

		protected override void InitLayout()
		{
			// An execution time deserialized before layout is applied through the property here,
			// so the timer starts at run time.
			bool flag = !base.DesignMode && m_execTime != 0 && pExecTimer == null;
			if (flag)
			{
				ExecutionTimeAllowed = m_execTime;
			}
			base.InitLayout();
		}
	}
}
