/*
 * Loads one class from an assembly file by name and gives late-bound access to a single instance
 * of it through reflection, reading and writing properties and public fields, calling methods and
 * binding events by name. The constructor creates a named AppDomain and then calls LoadAssembly,
 * which stores the type and instance in two shared fields that every accessor reads. If no
 * instance is made, the constructor unloads that domain and throws with the failure message. The
 * accessors return false instead of throwing, both when the type is unset and when the reflection
 * call fails. CAssemblySite is a minimal ISite that carries the same five strings the constructor
 * takes.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Security;
using System.Security.Policy;
using System.Security.Principal;
using System.Security.Permissions;

namespace Framework
{
    public class CLoader
    {
        /// <summary>
        /// Set by the constructor and set to null by UnLoad.
        /// </summary>
        private AppDomain appDomain;
        /// <summary>
        /// Both set together by LoadAssembly, then read by every accessor, which all return false
        /// while the type is null.
        /// </summary>
        private Object oInstanceObject;
        private System.Type tInstanceType;

        /// <summary>
        /// Matches the no-argument MethodInvoke overload, giving a success flag and passing the
        /// method's result back by ref.
        /// </summary>
        public delegate Boolean MethodInvokeDelegate(String MethodName, ref Object ReturnedValue);
	
        /// <summary>
        /// Assigned only after a successful load, bound to this instance's no-argument
        /// MethodInvoke.
        /// </summary>
        public CLoader.MethodInvokeDelegate MethodInvokeDG;

        public CLoader(String sStartupPath, String sProductName, String sAssemblyPath, String sAssemblyName, String sAssemblyClassName)
        {

            AppDomainSetup setup = new AppDomainSetup();

            // ApplicationBase comes from the caller, and the private probing path is the current
            // domain's base directory.
            setup.ApplicationBase = sStartupPath;
         
            setup.PrivateBinPath = AppDomain.CurrentDomain.BaseDirectory;
            setup.ApplicationName = sAssemblyName;
            // Assembly.LoadFile below loads into the current domain, not this one. This domain is
            // only created here and unloaded in UnLoad, or below when the class cannot be loaded.
            appDomain =AppDomain.CreateDomain(sProductName, null,setup);

            Object objMessage = "";
            // The folder and file name are joined with a backslash, so "C:\App" and "Mod.dll"
            // become "C:\App\Mod.dll".
            Boolean result = LoadAssembly(sAssemblyPath + "\\" + sAssemblyName, sAssemblyClassName, ref objMessage);
            if (!result)
            {
               // The domain is unloaded before throwing, so a failed construction does not leave
               // it loaded, and the exception text is whatever LoadAssembly put in objMessage.
               AppDomain.Unload(appDomain);
               throw new Exception(objMessage.ToString());
            }
            
            MethodInvokeDG = new CLoader.MethodInvokeDelegate(MethodInvoke);
        }

        /// <summary>
        /// Returns true only when an instance was created with the type's default constructor. On
        /// false, objMessage holds the reason. Calling it again replaces the stored type and
        /// instance.
        /// </summary>
        public Boolean LoadAssembly(String AssemblyNamePath, String ClassFullName, ref Object objMessage)
        {
        try
        {
            // Load the assembly at the specified path.
            Assembly myAssembly = Assembly.LoadFile(AssemblyNamePath);

            // Get the Type from the Assembly, ignoring case as CreateInstance below does.
            // returns null if the type isn't found
            tInstanceType= myAssembly.GetType(ClassFullName, false, true);

            // Create an instance of our Type.    
            oInstanceObject = myAssembly.CreateInstance(ClassFullName, true);

            // Success depends only on the instance.
            if (oInstanceObject != null)
            {
                return true;
            }
            else
            {
                objMessage = String.Format("Can not find Class {0}. ",ClassFullName);
                return false;
            }
         }
         catch(Exception e)
         {
              // ToString carries the exception type, message and stack trace, not just the
              // message.
              objMessage=e.ToString();
              return false;
          }

        }


        /// <summary>
        /// Looks up a public property by name, so a name that matches nothing makes the call on the
        /// null result throw, and the catch turns that into false, as it does for a value of the
        /// wrong type.
        /// </summary>
        public Boolean SetValueOF(String FieldName,System.Type FieldType, Object Value)
        {
            
            try
            {
                if (tInstanceType != null)
                {
                 PropertyInfo myProperty = tInstanceType.GetProperty( FieldName);
                 myProperty.SetValue(oInstanceObject, Value, null);
                 return true;
                }
                else
                {
                 return false;
                }

            }
            catch 
            {
                return false;
            }
        }

        /// <summary>
        /// Reads a public property the same way as SetValueOF; on false, ReturnedValue is left as
        /// the caller passed it.
        /// </summary>
        public Boolean GetValueOF(String FieldName, System.Type FieldType, ref Object ReturnedValue)
        {
            try
            {
                if (tInstanceType != null)
                {
                    PropertyInfo myProperty = tInstanceType.GetProperty(FieldName);
                    ReturnedValue = myProperty.GetValue(oInstanceObject, null); 
                    return true;
                }
                else
                {
                 return false;
                }
            }
            catch
            {
                return false;
            }
        }


       /// <summary>
       /// Drops the instance reference and unloads the domain created by the constructor.
       /// </summary>
       public void UnLoad()
       {
           
            if (oInstanceObject != null)
            {
                oInstanceObject = null;
            }
            AppDomain.Unload(appDomain);
            appDomain=null;

        }



        /// <summary>
        /// Unlike GetValueOF, this reads a public field rather than a property, so a property name
        /// finds nothing and gives false.
        /// </summary>
        public Boolean GetObject(String FieldName, System.Type FieldType, ref Object ReturnedValue)
        {
            try
            {
                if (tInstanceType != null)
                {
                    FieldInfo myField = tInstanceType.GetField(FieldName);
                    ReturnedValue = myField.GetValue(oInstanceObject);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }


        
        /// <summary>
        /// The method is called without arguments, so a method that takes any parameter ends in
        /// false.
        /// </summary>
        public Boolean MethodInvoke(String MethodName, ref Object ReturnedValue)
        {

            try
            {
                if (tInstanceType != null)
                {
                    // If the type has several public overloads with this name, GetMethod throws
                    // AmbiguousMatchException, and the result is false.
                    MethodInfo myMethod = tInstanceType.GetMethod(MethodName);
                    Object[] myParam = new Object[0];
                    // Exceptions thrown inside the target method arrive wrapped in
                    // TargetInvocationException and also end in false.
                    ReturnedValue = myMethod.Invoke(oInstanceObject, myParam);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
      }

        /// <summary>
        /// The argument is wrapped in a one-element array, so an array passed here reaches the
        /// method as one argument, not spread over its parameters as in the next overload.
        /// </summary>
        public Boolean MethodInvoke(String MethodName, Object parameter, ref Object ReturnedValue)
        {
            
                try
                {
                    if (tInstanceType != null)
                    {
                     MethodInfo myMethod = tInstanceType.GetMethod(MethodName);

                     Object[] myParam = new Object[] { parameter };
                     ReturnedValue = myMethod.Invoke(oInstanceObject, myParam);
                     return true;
                    }
                 else
                 {
                    return false;
                  }
            }
            catch
            {
                return false;
            }
      }


        public Boolean MethodInvoke(String MethodName, Object[] parameters, ref Object ReturnedValue)
        {

                try
                {
                    if (tInstanceType != null)
                    {
                        MethodInfo myMethod = tInstanceType.GetMethod(MethodName);
                        // The array is passed as is, and its length and element types must match
                        // the method's parameters, or Invoke throws and the result is false.
                        ReturnedValue = myMethod.Invoke(oInstanceObject, parameters);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
        }


        /// <summary>
        /// The delegate must be of the event's handler type; otherwise AddEventHandler throws and
        /// the result is false.
        /// </summary>
        public Boolean BindEventHandler(String EventName, Delegate EventHandler)
        {
            try
            {
                if (tInstanceType != null)
                {
                    EventInfo myevent = tInstanceType.GetEvent(EventName);
                    myevent.AddEventHandler(oInstanceObject, EventHandler);
                    return true;
                }
                else
                {
                    return false;
                }
             }
                catch
                {
                    return false;
                }
      
        }
     

      }


      /// <summary>
      /// Component and Container stay null and DesignMode stays false, because only the constructor
      /// writes them; only Name can be changed afterwards.
      /// </summary>
      public  class CAssemblySite : ISite, IServiceProvider
      {
          private IComponent m_Component;
          private IContainer m_Container;
          private bool m_DesignMode;
          private String m_Name;

          public String sStartupPath;
          public String sProductName;
          public String sAssemblyPath;
          public String sAssemblyName;
          public String sAssemblyClassName;


       
          public virtual IComponent Component
          {
              get
              {
                  return m_Component;
              }
          }

        
          public virtual IContainer Container
          {
              get
              {
                  return m_Container;
              }
          }

        
          public virtual bool DesignMode
          {
              get
              {
                  return m_DesignMode;
              }
          }

        
          public virtual String Name
          {
			get
			{
				return m_Name;
			}
            set
            {
                m_Name=value;
            }
          }

 
          /// <summary>
          /// Answers null for every service type.
          /// </summary>
          public virtual object GetService(System.Type serviceType)
          {
              return null;
              
          }

          public CAssemblySite()
          {
              m_Component = null;
              m_Container = null;
              m_DesignMode = false;
              m_Name = "";
              sStartupPath = "";
              sProductName = "";
              sAssemblyPath = "";
              sAssemblyName = "";
              sAssemblyClassName = "";

          }
      }

  }
