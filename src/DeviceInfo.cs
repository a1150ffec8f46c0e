/*
 * Holds one device's identity and PCI location: vendor and model names and IDs, slot path, bus,
 * device and function numbers, flags and a list of resources. Every property is a plain get/set
 * over its field, with no checks. The constructor fills all fields so none starts null, and each
 * number except DriverInstalled starts at -1.
 */
using System;
using System.Collections;

namespace Agilent.TMFramework.Connectivity
{
	public class DeviceInfo
	{
		private string m_vendor;
		public string Vendor
		{
			get
			{
				return m_vendor;
			}
			set
			{
				m_vendor = value;
			}
		}

		private string m_model;
		public string Model
		{
			get
			{
				return m_model;
			}
			set
			{
				m_model = value;
			}
		}


		int m_vendor_ID;
		public int Vendor_ID
		{
			get
			{
				return m_vendor_ID;
			}
			set
			{
				m_vendor_ID = value;
			}
		}

		int m_model_ID;
		public int Model_ID
		{
			get
			{
				return m_model_ID;
			}
			set
			{
				m_model_ID = value;
			}
		}

		/// <summary>
		/// The getter returns the builder itself, so a caller appending to it changes this object's
		/// slot path.
		/// </summary>
		System.Text.StringBuilder m_slot_path;
		public System.Text.StringBuilder Slot_path
		{
			get
			{
				return m_slot_path;
			}
			set
			{
				m_slot_path = value;
			}
		}

		int m_bus_num;
		public int Bus_num
		{
			get
			{
				return m_bus_num;
			}
			set
			{
				m_bus_num = value;
			}
		}

		int m_dev_num;
		public int Dev_num
		{
			get
			{
				return m_dev_num;
			}
			set
			{
				m_dev_num = value;
			}
		}

		int m_fun_num;
		public int Fun_num
		{
			get
			{
				return m_fun_num;
			}
			set
			{
				m_fun_num = value;
			}
		}

		bool m_isAgilentDev;
		public bool IsAgilentDev
		{
			get
			{
				return m_isAgilentDev;
			}
			set
			{
				m_isAgilentDev =value;
			}
		}

		/// <summary>
		/// An int rather than a bool; the constructor starts it at 0.
		/// </summary>
		int m_driverInstalled;
		public int DriverInstalled
		{
			get
			{
				return m_driverInstalled;
			}
			set
			{
				m_driverInstalled = value;
			}
		}

		/// <summary>
		/// Callers get the list itself and can add to it in place; nothing here fixes its element
		/// type.
		/// </summary>
		ArrayList m_resourceList;
		public ArrayList ResourceList
		{
			get
			{
				return m_resourceList;
			}
			set
			{
				m_resourceList=value;
			}
		}


		bool m_useTranslationDll;
		public bool UseTranslationDll
		{
			get
			{
				return m_useTranslationDll;
			}
			set
			{
				m_useTranslationDll = value;
			}
		}


		public DeviceInfo()
		{
			m_vendor = String.Empty;
			m_model = String.Empty;
			m_vendor_ID = -1;
			m_model_ID = -1;
			m_slot_path = new System.Text.StringBuilder("");
			m_bus_num = -1;
			m_dev_num = -1;
			m_fun_num = -1;
			m_resourceList = new ArrayList();
			m_isAgilentDev = false;
			m_driverInstalled = 0;
			m_useTranslationDll = false;
		}
	}
}
