/*
 * Finds the activity that is in the foreground, for services that must reach the visible screen.
 * GetTopActivity asks the MvvmCross top-activity tracker first. It then walks the platform's
 * internal activity records by Java reflection, and a non-null reflection result replaces the
 * tracker's answer. Errors in the reflection path are logged and become null instead of
 * exceptions.
 */
using System;
using Android.App;
using Java.Lang;
using Java.Util;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Platforms.Android;

namespace DeltaMaster.Android.CoreServices
{
    public class ActivityHelper
    {
        /// <summary>
        /// Resolved in the static initializer, so an ILoggerFactory must be registered in the
        /// MvvmCross container before the class is first used.
        /// </summary>
        public static readonly ILogger _logger = Mvx.IoCProvider.Resolve<ILoggerFactory>().CreateLogger<ActivityHelper>();
        
        public static Activity GetTopActivity()
        {
            // Try with Android lifecycle first
            var activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            
            // Try with reflection as a backup, or where the new lifecycle is not being covered
            var reflectionActivity = GetCurrentActivityByReflection();
            // Reflection wins whenever it finds an activity; the tracker's value, possibly null,
            // is kept only when reflection returns null.
            if (reflectionActivity != null && activity != reflectionActivity)
            {
                activity = reflectionActivity;
            }

            return activity;
        }

        private static Activity GetCurrentActivityByReflection()
        {
            try
            {
                var activityThreadClass = Class.ForName("android.app.ActivityThread");
                var activityThread = activityThreadClass.GetMethod("currentActivityThread", new Class[0]).Invoke(null, new Java.Lang.Object[0]);
                var activitiesField = activityThreadClass.GetDeclaredField("mActivities");
                // Lifts Java access checks so Get can read the field even when it is not public.
                activitiesField.Accessible = true;

                var activities = activitiesField.Get(activityThread) as IMap;
                if (activities == null)
                    return null;

                foreach (Java.Lang.Object activityRecord in activities.Values())
                {
                    var activityRecordClass = activityRecord.Class;
                    var pausedField = activityRecordClass.GetDeclaredField("paused");
                    pausedField.Accessible = true;
                    // The first record whose paused flag is false is returned; if every record is
                    // paused, the loop ends and null is returned.
                    if (!pausedField.GetBoolean(activityRecord))
                    {
                        var activityField = activityRecordClass.GetDeclaredField("activity");
                        activityField.Accessible = true;
                        return (Activity)activityField.Get(activityRecord);
                    }
                }
            }
            catch (Java.Lang.Exception ex)
            {
                _logger.LogError(ex, "Error while getting current activity.");
            }
            catch (System.Exception ex)
            {
                _logger.LogError(ex, "Error while getting current activity.");
            }

            return null;
        }
    }
}
