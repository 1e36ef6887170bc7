/*
 * Keeps the current Consultation as JSON in app preferences under one key, with matching sync and
 * Task-returning readers and writers. The Task-returning versions contain no await, so they run
 * synchronously and return completed tasks. Readers return null when nothing is stored or the JSON
 * cannot be parsed. Writers return false if serializing or saving throws, so callers see failures
 * as values, never as exceptions.
 */
using System;
using System.Threading.Tasks;
using bridaNia.Api.Models;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using Refit;
using Xamarin.Forms;
using System.Linq;
using Xamarin.Essentials;

namespace bridaNia.Helpers
{
    public static class ConsultationMethods
    {
        //Method for fetching the Consultation object from Shared Preferences
        //Params : void
        //Returns : a Consultation object
        public static async Task<Consultation> FetchConsultationFromPreferencesAsync()
        {
            try
            {
                var consultation = Preferences.Get("CurrentConsultation", "");
                // The empty default marks a key that was never written; a stored null consultation
                // is saved as "null" and also reads back as null.
                if (consultation == "")
                    return null;
                return JsonConvert.DeserializeObject<Consultation>(consultation);
            }
            catch (Exception)
            {

                return null;
            }
        }

        public static Consultation FetchConsultationFromPreferences()
        {
            try
            {
                var consultation = Preferences.Get("CurrentConsultation", "");

                if (consultation == "")
                    return null;

                return JsonConvert.DeserializeObject<Consultation>(consultation);
            }
            catch (Exception)
            {
                return null;
            }
        }




        //Method for storing the Consultation object in Shared Preferences
        //Params : a Consultation object
        //Returns : bool (True if successful ; False if unsuccessful)
        public static bool StoreConsulationInPreferences(Consultation consultation)
        {
            try
            {
                // Each call overwrites the previous consultation under the same key.
                Preferences.Set("CurrentConsultation", JsonConvert.SerializeObject(consultation));
                return true;
            }
            catch (Exception)
            {
                
                return false;
            }
        }

        public static async Task<bool> StoreConsultationInPreferencesAsync(Consultation consultation)
        {
            try
            {
                // Uses the same key and format as the sync writer, so either reader can load what
                // it stores.
                Preferences.Set("CurrentConsultation", JsonConvert.SerializeObject(consultation));
                return true;
            }
            catch (Exception)
            {

                return false;
            }
        }
    }
}
