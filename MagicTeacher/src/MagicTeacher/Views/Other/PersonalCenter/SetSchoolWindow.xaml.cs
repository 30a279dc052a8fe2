/*
 * Drives a four-step cascading picker of province, city, area and school, where each step rebuilds
 * its list from hard-coded data and switches which panel is visible. Clicking an item copies its
 * text into that step's header text block, highlights it in its list and builds the next step.
 * Picking a school sends all four header texts to the server through SelectSchoolToServer.
 * ShowListBox records the current step in m_CurtState so the return button can go back one level.
 * Every entry is an AreaSelectItem initialised with its text and a click callback that receives
 * the clicked Button.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using MagicTeacher.Src.Networks.ToServer.PersonalCenterToServer;

namespace MagicTeacher.Views.Other.PersonalCenter
{
    /// <summary>
    /// SetSchoolWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SetSchoolWindow : Window
    {
        /// <summary>
        /// Current step, 1 to 4 as set by ShowListBox; btnReturn_Click reads it to go back one
        /// level. It is 0 only until the constructor's first ShowListBox(1).
        /// </summary>
        private int m_CurtState = 0;
        public SetSchoolWindow()
        {
            InitializeComponent();

            // Builds the province list, which also switches the window to step 1.
            SetProvinceItem();
        }

        /// <summary>
        /// Single flat lists: the same cities are offered for every province, and the same areas
        /// for every city.
        /// </summary>
        private List<string> Province = new List<string> { "江苏省", "浙江省", "黑龙江省", "辽宁省" };

        private List<string> City = new List<string> { "连云港", "盐城" };

        private List<string> Area = new List<string> { "青口镇", "赣马镇" };

        /// <summary>
        /// SetSchoolItem creates one SchoolItem panel per key and fills it with that key's names;
        /// the keys themselves are never displayed, and names may repeat.
        /// </summary>
        private Dictionary<string, List<string>> School = new Dictionary<string, List<string>>
        {
            { "a", new List<string>{"中心小学","中心小学","中心小学" } },
            { "b", new List<string>{"中心小学","中心小学","中心小学" } },
            { "c", new List<string>{"中心小学","中心小学","中心小学" } }
        };

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a single click starts a drag, so the second press of a double-click does not
            // call DragMove again.
            if (e.ClickCount == 1)
                this.DragMove();
        }

        private void SetProvinceItem()
        {
            // Clearing first keeps repeated calls from appending a second copy of every province.
            lstProvinceItem.Items.Clear();

            // Step 1 also collapses the city header and empties its text.
            ShowListBox(1);

            for (int i = 0; i < Province.Count; i++)
            {
                AreaSelectItem oItem = new AreaSelectItem();
                // On click: show the province in its header, highlight it, then rebuild and show
                // the city step.
                oItem.Init(Province[i], 12, s =>
                {
                    // Invoke runs synchronously on the window's dispatcher, so the header text is
                    // set before the next step is built.
                    this.Dispatcher.Invoke(
                    new System.Action(
                        delegate
                    {
                        tbProvince.Text = (string)s.Content;
                    }));
                    
                    SetItemsColor(lstProvinceItem.Items, s);

                    // Every province click rebuilds the city list from scratch.
                    SetCityItem();
                });

                lstProvinceItem.Items.Add(oItem);
            }
        }

        private void SetCityItem()
        {
            lstCityItem.Items.Clear();
            
            // Step 2 collapses and empties the area header, so an area chosen on an earlier pass
            // is dropped.
            ShowListBox(2);

            for (int i = 0; i < City.Count; i++)
            {
                AreaSelectItem oItem = new AreaSelectItem();
                oItem.Init(City[i], 12, s =>
                    {
                        this.Dispatcher.Invoke(
                                new System.Action(
                                delegate
                                {
                                    tbCity.Text = (string)s.Content;
                                }));
                        SetItemsColor(lstCityItem.Items, s);
                        // Choosing a city moves on to the area step.
                        SetAreaItem();
                    });

                lstCityItem.Items.Add(oItem);
            }
        }

        private void SetAreaItem()
        {
            lstAreaItem.Items.Clear();
            
            // Step 3 empties the school header and shows the city header. This happens both after
            // a city click and when returning from step 4, so either way a chosen school is
            // dropped.
            ShowListBox(3);
            
            for (int i = 0; i < Area.Count; i++)
            {
                AreaSelectItem oItem = new AreaSelectItem();
                oItem.Init(Area[i], 12, s =>
                    {
                        this.Dispatcher.Invoke(
                            new System.Action(
                            delegate
                            {
                                tbArea.Text = (string)s.Content;
                            }));
                        SetItemsColor(lstAreaItem.Items, s);
                        SetSchoolItem();
                        
                    });

                lstAreaItem.Items.Add(oItem);
            }
        }

        private void SetSchoolItem()
        {
            // Removes the previous SchoolItem panels so each area click shows a single set of
            // groups.
            stpSchool.Children.Clear();
            ShowListBox(4);

            // Copies the keys into a list so they can be indexed alongside the School lookup.
            var list = new List<string>(School.Keys);
            for (int i = 0; i < list.Count; i++)
            {
                SchoolItem oSchoolItem = new SchoolItem();
                // Empties the new panel's list so it holds only the names added below.
                oSchoolItem.lstSchoolItem.Items.Clear();
                stpSchool.Children.Add(oSchoolItem);

                var chilList = School[list[i]];
                for (int j = 0; j < chilList.Count; j++)
                {
                    AreaSelectItem oItem = new AreaSelectItem();
                    // Each school entry is 200 wide; entries at even indexes get a right margin of
                    // 40. With three names, entries 0 and 2 get the gap and entry 1 does not.
                    oItem.gridSelect.Width = 200;
                    if (j % 2 == 0)
                    {
                        oItem.gridSelect.Margin = new Thickness(0, 0, 40, 0);
                    }
                    oItem.Init(chilList[j], 12, s =>
                    {
                        // The school header is filled synchronously here, so SendSchoolMsg below
                        // reads the clicked name.
                        this.Dispatcher.Invoke(
                                new System.Action(
                                delegate
                                {
                                    // The school header was collapsed by ShowListBox(3), so it
                                    // must be shown again before it is filled.
                                    ShowSchoolTB(true);
                                    tbSchool.Text = (string)s.Content;
                                }));
                        // Recolouring covers only this group's list; the lists in other SchoolItem
                        // panels are not touched.
                        SetItemsColor(oSchoolItem.lstSchoolItem.Items, s);
                        // The message is sent on every school click, so clicking several schools
                        // in turn sends several messages.
                        SendSchoolMsg();
                    });

                    oSchoolItem.lstSchoolItem.Items.Add(oItem);
                }                
            }
        }

        private void SendSchoolMsg()
        {
            // Reads the four header text blocks at call time rather than stored selections, so it
            // sends whatever they currently show.
            new SelectSchoolToServer().SendSchoolMsg(tbProvince.Text, tbCity.Text, tbArea.Text, tbSchool.Text);
        }

        /// <summary>
        /// Shows exactly one of the four lists for the given step and adjusts the headers and
        /// buttons. Any other value only stores the step and changes nothing visible.
        /// </summary>
        private void ShowListBox(int nState)
        {
            m_CurtState = nState;
            switch (nState)
            {
                case 1:
                    // Step 1 hides both buttons and clears only the city header; the area and
                    // school headers are not touched here.
                    ShowCityTB(false);
                    btnNoFind.Visibility = System.Windows.Visibility.Hidden;
                    btnReturn.Visibility = System.Windows.Visibility.Hidden;

                    lstProvinceItem.Visibility = System.Windows.Visibility.Visible;
                    lstCityItem.Visibility = System.Windows.Visibility.Hidden;
                    lstAreaItem.Visibility = System.Windows.Visibility.Hidden;
                    scvSchool.Visibility = System.Windows.Visibility.Hidden;
                    break;
                case 2:
                    // Step 2 clears the area header and shows the back button.
                    ShowAreaTB(false);
                    btnNoFind.Visibility = System.Windows.Visibility.Hidden;
                    tbProvince.Visibility = System.Windows.Visibility.Visible;
                    btnReturn.Visibility = System.Windows.Visibility.Visible;

                    lstProvinceItem.Visibility = System.Windows.Visibility.Hidden;
                    lstCityItem.Visibility = System.Windows.Visibility.Visible;
                    lstAreaItem.Visibility = System.Windows.Visibility.Hidden;
                    scvSchool.Visibility = System.Windows.Visibility.Hidden;
                    break;
                case 3:
                    ShowSchoolTB(false);
                    ShowCityTB(true);
                    // The no-find button is visible only in steps 3 and 4.
                    btnNoFind.Visibility = System.Windows.Visibility.Visible;

                    lstProvinceItem.Visibility = System.Windows.Visibility.Hidden;
                    lstCityItem.Visibility = System.Windows.Visibility.Hidden;
                    lstAreaItem.Visibility = System.Windows.Visibility.Visible;
                    scvSchool.Visibility = System.Windows.Visibility.Hidden;
                    break;
                case 4:
                    // Step 4 shows the area header; the school header stays collapsed until a
                    // school is clicked.
                    ShowAreaTB(true);
                    btnNoFind.Visibility = System.Windows.Visibility.Visible;

                    lstProvinceItem.Visibility = System.Windows.Visibility.Hidden;
                    lstCityItem.Visibility = System.Windows.Visibility.Hidden;
                    lstAreaItem.Visibility = System.Windows.Visibility.Hidden;
                    scvSchool.Visibility = System.Windows.Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Collapsing also empties the text, so a later step does not pick up a value from an
        /// earlier pass.
        /// </summary>
        private void ShowCityTB(bool bShow)
        {
            tb1.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
            tbCity.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
            if (bShow == false)
                tbCity.Text = "";
        }

        private void ShowAreaTB(bool bShow)
        {
            tb2.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
            tbArea.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
            if (bShow == false)
                tbArea.Text = "";
        }

        private void ShowSchoolTB(bool bShow)
        {
            tb3.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
            tbSchool.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
            if (bShow == false)
                tbSchool.Text = "";
        }

        /// <summary>
        /// Sets every AreaSelectItem's radio button in the list to #555555 and then paints the
        /// clicked button #ff6b4c, leaving one highlighted entry. Entries of other types are
        /// skipped. A new BrushConverter parses the colour string for each item.
        /// </summary>
        private void SetItemsColor(ItemCollection oList, Button oItemBtn)
        {
            this.Dispatcher.Invoke(
                        new System.Action(
                            delegate
                            {
                                for (int i = 0; i < oList.Count; i++)
                                {
                                    if (oList[i] is AreaSelectItem)
                                    {
                                        var item = (AreaSelectItem)oList[i];
                                        item.btnRadio.Foreground = (System.Windows.Media.Brush)new BrushConverter().ConvertFrom("#555555");
                                    }
                                }
                                oItemBtn.Foreground = (System.Windows.Media.Brush)new BrushConverter().ConvertFrom("#ff6b4c");

                            }));

        }

        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            // Goes back one step by re-showing the previous list without rebuilding it; in step 1
            // or the initial 0 nothing happens.
            switch (m_CurtState)
            {
                case 2:
                    ShowListBox(1);
                    break;
                case 3:
                    ShowListBox(2);
                    break;
                case 4:
                    ShowListBox(3);
                    break;
                default:
                    break;
            }
        }
        
    }
}
