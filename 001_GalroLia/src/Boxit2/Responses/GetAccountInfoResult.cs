/*
 * Serializable account-info shapes: id, email, country, locale, referral link and flags, with the
 * person's name split into a nested DBName holding given, surname, familiar, display and
 * abbreviated forms.
 */
using System;

namespace Boxit2.Responses
{
    [Serializable]
    public class AccountInfo
    {
        public string account_id;
        public DBName name;
        public string email;
        public bool email_verified;
        public bool disabled;
        public string country;
        public string locale;
        public string referral_link;
        public bool is_paired;
    }

    [Serializable]
    public class DBName
    {
        public string given_name;
        public string surname;
        public string familiar_name;
        public string display_name;
        public string abbreviated_name;
    }

}
