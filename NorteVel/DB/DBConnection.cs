/*
 * Keeps one lazily created shared instance holding a SQLite connection to a database file in the
 * user's Documents folder, and reads and writes the Config row stored there. Callers must call
 * Connect and then CreateDataBaseConfig before SelectConfig or UpdateConfig, because those use the
 * connection field directly. SelectConfig inserts a default row when the table is empty, so a
 * fresh install still yields settings.
 */
using NorteVel.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;

namespace NorteVel.DB
{
    public class DBConnection
    {
        public SQLiteConnection connection;
        public static DBConnection db;
        private string folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        public static DBConnection Instance()
        {
            if (db == null)
            {
                db = new DBConnection();
            }

            return db;
        }

        public void Connect()
        {
            // Connect can be called repeatedly, since every DataService request calls it, and
            // later calls reuse the connection.
            if (connection == null)
            {
                connection = new SQLiteConnection(System.IO.Path.Combine(folder, "Produtos1.db"), true);
            }
        }

        public bool CreateDataBaseConfig()
        {
            // Failures are reported as false instead of thrown.
            try
            {                
                connection.CreateTable<Config>();
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public void InsertConfigPadrao()
        {
            try
            {
                Config config = new Config();
                connection.Insert(config);
            }
            catch (Exception) { }
        }
        public Config SelectConfig()
        {
            List<Config> myList = connection.Table<Config>().ToList();
            // On an empty table a default Config is inserted and the table is read again, so the
            // first row carries the default WebService value.
            if (myList.Count == 0)
            {
                InsertConfigPadrao();
                myList = connection.Table<Config>().ToList();
            }

            return myList[0];
        }

        public bool UpdateConfig(Config config)
        {
            try
            {
                connection.Update(config);
                
                return true;
            }
            catch (Exception) { return false; }
        }
    }
}
