/*
 * Shows stored access-control events in a list and lets the user filter them by owner name,
 * identifier, date range and event type. Each load runs the same three steps in order, whether it
 * happens at construction, on Find or on Clear. CreateFilterString turns the current control
 * values into SQL condition text in FilterString. SQLiteProvider.GetListACSEventsData fetches the
 * matching rows into Data. UpdateData then redraws the list and the count label from Data, and
 * these two properties are the only state the steps share.
 */
using BralaZa.ACSAgent.Data;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BralaZa.ACSAgent.Forms
{
    /// <summary>
    /// Список событий системы контроля доступа
    /// </summary>
    public partial class ACSEventsListForm : Form
    {
        /// <summary>
        /// Holds the clause text built by CreateFilterString, which is passed unchanged to
        /// GetListACSEventsData; it is empty when no filter applies and otherwise starts with "
        /// WHERE ".
        /// </summary>
        private string FilterString { get; set; }

        /// <summary>
        /// Holds the rows from the last query; UpdateData renders only this list, so it must be
        /// reassigned before each UpdateData call to show new results.
        /// </summary>
        private List<ACSEvent> Data { get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        public ACSEventsListForm()
        {
            InitializeComponent();

            // The columns follow the same order as the six values each ListViewItem in UpdateData
            // carries, because subitems map to columns by position.
            acsEventsListView.Columns.Add("Дата");
            acsEventsListView.Columns.Add("Идентификатор");
            acsEventsListView.Columns.Add("Имя владельца");
            acsEventsListView.Columns.Add("Контроллер");
            acsEventsListView.Columns.Add("Тип");
            acsEventsListView.Columns.Add("Доп. инф.");

            // At construction the filter uses the controls' initial values: empty text boxes, no
            // checked types and whatever values the date pickers start with.
            CreateFilterString();
            Data = SQLiteProvider.GetListACSEventsData(FilterString);
            UpdateData();

            // The columns are sized after the first fill, to their header captions rather than to
            // the row contents.
            acsEventsListView.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
        }

        private void UpdateData()
        {
            // Clearing first stops repeated searches from appending rows to the previous result.
            acsEventsListView.Items.Clear();

            foreach (var item in Data)
            {
                // Stays empty when the type and direction pair matches none of the cases below, so
                // such rows show a blank Type cell.
                string type = "";

                // The label combines event type and direction: Pass with Exit gives "Выход", and
                // RefuseFromPass with Enter gives "Отказ от входа".
                switch (item.Type)
                {
                    case Common.EventType.Pass:
                        switch (item.Direction)
                        {
                            case Common.Direction.Enter:
                                type = "Вход";
                                break;
                            case Common.Direction.Exit:
                                type = "Выход";
                                break;
                        }
                        break;
                    case Common.EventType.RequestToCheck:
                        switch (item.Direction)
                        {
                            case Common.Direction.Enter:
                                type = "Запрос на вход";
                                break;
                            case Common.Direction.Exit:
                                type = "Запрос на выход";
                                break;
                        }
                        break;
                    case Common.EventType.RefuseFromPass:
                        switch (item.Direction)
                        {
                            case Common.Direction.Enter:
                                type = "Отказ от входа";
                                break;
                            case Common.Direction.Exit:
                                type = "Отказ от выхода";
                                break;
                        }
                        break;
                }

                // A null controller shows as an empty cell instead of being dereferenced.
                ListViewItem tmpListViewItem = new ListViewItem(new[] {
                    item.Date.ToString(),
                    item.Barcode,
                    item.PersonName,
                    item.Controller != null ? item.Controller.Name : "",
                    type,
                    item.Description
                });

                acsEventsListView.Items.Add(tmpListViewItem);
            }

            eventsQty.Text = "Всего событий:" + Data.Count.ToString();
        }

        private void CreateFilterString()
        {
            // The first condition appended gets " WHERE " and every later one gets " AND ", so any
            // subset of the four blocks below forms a valid clause.
            bool isFirstFilter = true;

            FilterString = string.Empty;

            if (!string.IsNullOrEmpty(personNameTxt.Text))
            {
                if (isFirstFilter)
                {
                    isFirstFilter = false;
                    FilterString += " WHERE ";
                }
                else
                {
                    FilterString += " AND ";
                }

                // Single quotes are doubled so the typed name stays inside the SQL string literal,
                // and % on both sides matches it anywhere in PersonName.
                FilterString += "PersonName LIKE '%" + personNameTxt.Text.Replace("'", "''") + "%'";
            }

            if (dateFrom.Value != DateTime.MinValue)
            {
                if (isFirstFilter)
                {
                    isFirstFilter = false;
                    FilterString += " WHERE ";
                }
                else
                {
                    FilterString += " AND ";
                }

                // The range starts at midnight of the From day and by default ends at 23:59:59
                // that day; only a Till value later than From replaces the end. For example, From
                // at 14:20 on day D with Till at 10:00 on D gives D 00:00:00 to D 23:59:59, while
                // Till at 18:00 on D+2 gives D 00:00:00 to D+2 18:00.
                var startDate = dateFrom.Value.Date;
                var endDate = startDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                if (dateTill.Value > dateFrom.Value)
                {
                    endDate = dateTill.Value;
                }
                // Both bounds are converted with ConvertToUnixTimestamp and compared inclusively
                // with the Date column as numbers.
                FilterString += string.Format("Date>={0} AND Date<={1}",
                    SQLiteProvider.ConvertToUnixTimestamp(startDate), SQLiteProvider.ConvertToUnixTimestamp(endDate));
            }

            if (eventsTypes.CheckedItems.Count > 0)
            {
                if (isFirstFilter)
                {
                    isFirstFilter = false;
                    FilterString += " WHERE ";
                }
                else
                {
                    FilterString += " AND ";
                }

                string typesString = string.Empty;
                // Each checked caption maps to its numeric EventType code, and " OR " is appended
                // after every term.
                foreach (var item in eventsTypes.CheckedItems)
                {
                    switch (item.ToString())
                    {
                        case "Проверка":
                            typesString += "EventType=0 OR ";
                            break;
                        case "Проход":
                            typesString += "EventType=1 OR ";
                            break;
                        case "Отказ от прохода":
                            typesString += "EventType=2 OR ";
                            break;
                    }
                }

                // Strips the trailing four-character " OR ": checking Проверка and Отказ от
                // прохода gives "EventType=0 OR EventType=2 OR ", trimmed to "EventType=0 OR
                // EventType=2". The parentheses keep these ORs from mixing with the surrounding
                // AND conditions.
                typesString = typesString.Remove(typesString.Length - 4);
                FilterString += "(" + typesString + ")";
            }

            if (!string.IsNullOrEmpty(keyTb.Text))
            {
                if (isFirstFilter)
                {
                    isFirstFilter = false;
                    FilterString += " WHERE ";
                }
                else
                {
                    FilterString += " AND ";
                }

                // No % is added, so the text must match the whole BarcodeNumber value unless it
                // contains LIKE wildcards itself; quotes are doubled as for the name.
                FilterString += "BarcodeNumber LIKE '" + keyTb.Text.Replace("'", "''") + "'";
            }
        }

        /// <summary>
        /// Rebuilds the filter, queries and redraws; the three calls must stay in this order
        /// because each one reads what the previous one set.
        /// </summary>
        private void findBtn_Click(object sender, EventArgs e)
        {
            CreateFilterString();
            Data = SQLiteProvider.GetListACSEventsData(FilterString);
            UpdateData();
        }

        private void clearBtn_Click(object sender, EventArgs e)
        {
            personNameTxt.Text = string.Empty;
            keyTb.Text = string.Empty;
            // Resets the range to today from 00:00:00 to 23:59:59 rather than removing it, so the
            // reload after Clear still filters by the current day.
            dateFrom.Value = DateTime.Now.Date;
            dateTill.Value = DateTime.Now.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
            // ClearSelected only removes the highlight; the loop below unchecks each item, which
            // empties CheckedItems and drops the type condition.
            eventsTypes.ClearSelected();
            for (int i = 0; i < eventsTypes.Items.Count; i++)
            {
                eventsTypes.SetItemChecked(i, false);
            }

            CreateFilterString();
            Data = SQLiteProvider.GetListACSEventsData(FilterString);
            UpdateData();
        }
    }
}
