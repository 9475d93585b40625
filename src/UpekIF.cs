using System;

namespace Wave.Preboot
{

    // Exception for issues related to sensor
    class SensorNotFoundException : Exception
    {
        public SensorNotFoundException() : base("a upek sensor was not found or there was a problem with the upek library") {}
    }

    /// <summary>
    /// this is just a class that implements IEnroller to provide a bridge
    /// to upek specific methods.
    /// </summary>
    class UpekManager : IEnroller
    {
        /// <summary>
        /// Created lazily by Initialize. Every operation other than the constructor,
        /// GetEnrollStatus and IsSensorWorking initializes it first and throws
        /// SensorNotFoundException if that fails.
        /// </summary>
        private Upek.IVTApiWrapper upek;
        private Upek.EnrollStatus enrollStatus;

        public UpekManager()
        {
            enrollStatus = Upek.EnrollStatus.EnrollStatusNoAction;
        }

        // returns this objects enroll status to enroll wrapper
        // this lets the enrollment indicate to the user what they
        // need to do to enroll a finger
        public Upek.EnrollStatus GetEnrollStatus ()
        {
            return enrollStatus;
        }
            
        public bool EnrollUser(string username, string domain, string passphrase)
        {
            // The passphrase is hashed with the same CreateKeyByte_16 as the card path, so both
            // enrollers derive the same key from one passphrase.
            Byte[] hash = Utils.CreateKeyByte_16(passphrase);

            return this.EnrollUser (username, domain, hash);
        }

        public bool EnrollUser(string username, string domain, Byte[] hash)
        {
            int status = (int)Upek.EnrollStatus.EnrollStatusNoAction;
            bool ret = false;

            if ( upek == null )
            {
                if ( ! Initialize() )
                {
                    throw new SensorNotFoundException ();
                }
            }


            // Convert Username & Domain to Lower Case
            username = username.ToLower();
            domain = domain.ToLower();

            // Names are lowercased as on the card path, so "Bob" and "bob" refer to the same
            // enrollment.
            ret = upek.EnrollUser (0, username, domain, hash, ref status);

            // The status is kept even when enrollment fails, so GetEnrollStatus can tell the user
            // what to do next.
            enrollStatus = (Upek.EnrollStatus)status;

            return ret;
        }

        public bool DeleteUser(string username, string domain)
        {
            if ( upek == null )
            {
                if ( ! Initialize() )
                    throw new SensorNotFoundException ();
            }

            // Convert Username & Domain to Lower Case
            username = username.ToLower();
            domain = domain.ToLower();

            return upek.DeleteUser (0, username, domain);
        }

        public bool IsUserEnrolled(string username, string domain)
        {
            
            if ( upek == null )
            {
                if ( ! Initialize() )
                    throw new SensorNotFoundException ();
            }

            // Convert Username & Domain to Lower Case
            username = username.ToLower();
            domain = domain.ToLower();

            return upek.IsUserEnabled(username, domain);
        }
        // this is just passes the call off to the upek function.
        // see the upek sdk documentation for usage information.
        public bool VerifyPassphrase (string username, string domain, string passphrase)
        {
            bool matchedFP;
            return VerifyPassphrase (username, domain, passphrase, out matchedFP);
        }

        public bool VerifyPassphrase (string username, string domain, string passphrase, out bool bMatchedFP)
        {
            if ( upek == null )
            {
                if ( ! Initialize() )
                    throw new SensorNotFoundException ();
            }


            // Convert Username & Domain to Lower Case
            username = username.ToLower();
            domain = domain.ToLower();

            Byte[] hash = Utils.CreateKeyByte_16(passphrase);

            bool ret = upek.VerifyPassphrase(username, domain, hash, out bMatchedFP);
            return ret;
        }

        // this method copies the passphrase to the provided array
        // notice that the array size must be equal to the size of the passphrase
        // for this to work correctly.
        public bool GetPassphrase (string username, string domain, byte[] passphrase)
        {
            if ( upek == null )
            {
                if ( ! Initialize() )
                    throw new SensorNotFoundException ();
            }


            // Convert Username & Domain to Lower Case
            username = username.ToLower();
            domain = domain.ToLower();

            System.Array pphrase;
            bool ret = upek.GetPassphrase(username, domain, out pphrase);
            // The result is copied into the caller's buffer. A shorter buffer throws
            // IndexOutOfRangeException and a longer one keeps its extra bytes. On failure the
            // buffer is untouched.
            if ( ret )
            {
                for ( int i=0; i<pphrase.Length; ++i )
                {
                    passphrase[i] = (byte)pphrase.GetValue(i);
                }
            }

            return ret;
        }

        public bool ChangePassphrase(string username, string domain, string newPassphrase)
        {
			if ( upek == null )
			{
                if ( ! Initialize() )
                       throw new SensorNotFoundException ();
			}

            // Convert Username & Domain to Lower Case
            username = username.ToLower();
            domain = domain.ToLower();

			Byte[] hash = Utils.CreateKeyByte_16 (newPassphrase);
			bool ret = upek.ReplacePassphrase (0, username, domain, hash);
			return ret;
		}

        public bool BeginTransaction()
        {
            if ( upek == null )
            {
                if ( ! Initialize() )
                    throw new SensorNotFoundException ();
            }
            // The transaction calls count as successful only on a return of 0.
            return (upek.BeginTransaction() == 0);
        }

        public bool CommitTransaction()
        {
            if ( upek == null )
            {
                if ( ! Initialize() )
                    throw new SensorNotFoundException ();
            }
            return (upek.CommitTransaction() == 0);
        }

        public bool AbortTransaction()
        {
            if ( upek == null )
            {
                if( ! Initialize() )
                    throw new SensorNotFoundException ();
            }
            return (upek.AbortTransaction() == 0);
        }

        /// <summary>
        /// create and destroy an object just to see if it works or not
        /// </summary>
        /// <returns></returns>
	    public bool IsSensorWorking ()
	    {
            // This makes up to five attempts: trycnt runs 1..5 and the loop stops at the first
            // success. Only the fifth failure is logged, and only COMException is caught.
            int trycnt = 0;
            bool loop;
		    Upek.IVTApiWrapper obj = null;

            do 
            {
		        loop = true;
                trycnt++;

                try
                {
				    obj = new Upek.CVTApiWrapperClass();
				    loop = true;
			    }
			    catch (System.Runtime.InteropServices.COMException ex)
			    {
                    loop = false;
                    obj = null;
                    if ( trycnt > 4 )
                    {
                        PrebootLog.GetLog().WriteError(ex.StackTrace);
                    }
			    }

            } while ( !loop && trycnt <= 4 );

            // The object was made only to see that it works, so it is released at once.
            if (obj != null && System.Runtime.InteropServices.Marshal.IsComObject(obj))
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
            }
		    return obj != null;
	    }

        private bool Initialize ()
        {
            // This uses the same five-try loop. After the fifth failure it logs and shows an error
            // box, then returns false so the caller throws SensorNotFoundException.
            int trycnt = 0;
            bool loop;
            do
            {
                loop = true;
                trycnt++;

                try
                {
                    upek = new Upek.CVTApiWrapperClass();
                    loop = true;
                } 
                catch (System.Runtime.InteropServices.COMException ex) 
                {

                    loop = false;
                    upek = null;
                    if ( trycnt > 4 )
                    {
                        PrebootLog.GetLog().WriteError(ex.StackTrace);
                        System.Windows.Forms.MessageBox.Show (Resource.strNoUpek + " " + Resource.strTryAgain, Resource.strUpekFail, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    }
                }
                
            } while ( !loop && trycnt <= 4 );
   
            return (upek != null);
        }
    } // UpekManager
} // Wave.Preboot
