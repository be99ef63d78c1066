/*
 * Wraps an IFile pointer that the caller supplies and stores as given; the public Dispose passes
 * true to the virtual overload, which then calls mp.
 */
using System;
using System.Runtime.InteropServices;

namespace LibPak5
{
	public partial class KPk5File : IDisposable
	{
		unsafe IFile* m_piFile;

    public unsafe KPk5File(IFile* piFile)
		{
			m_piFile = piFile;
    }

    protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] bool disposing )
    {
      if ( disposing )
      {
        mp();
      }
    }

		public void Dispose()
		{
      Dispose( true );
      GC.SuppressFinalize( this );
    }
	}
}
