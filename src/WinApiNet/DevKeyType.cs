/*
 * Flag values selecting device key, driver key, or both.
 */
using System;

namespace WinApiNet
{
	[Flags]
   public enum DevKeyType
	{
		DEV = 1,
		DRV = 2,
		BOTH = 4
	}
}
