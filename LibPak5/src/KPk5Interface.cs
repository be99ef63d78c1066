/*
 * Keeps a KPk5Module pointer that the constructor sets to null, behind the standard pattern where
 * the public Dispose calls the virtual overload with true.
 */
using System;
using System.Runtime.InteropServices;

namespace LibPak5
{
	public class KPk5Interface : IDisposable
	{
		unsafe KPk5Module* m_pk5;

    public unsafe KPk5Interface()
    {
      m_pk5 = null;
    }

		void Destroy()
		{
		}

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing )
    {
      if ( !disposing )
      {
      }
    }

		public void Dispose()
		{
      Dispose( true );
      GC.SuppressFinalize( this );
    }
	}
}
