<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>加班資料</title>
</head>
<body>
    <form id="form1" runat="server">
        加班日期：<asp:TextBox ID="set_ClockDate" runat="server" />
        <asp:Button ID="Button1" runat="server" Text="查詢" />
        <asp:GridView ID="GridView1" runat="server" DataSourceID="ObjectDataSource1" AllowPaging="True" AutoGenerateColumns="False">
            <Columns>
                <asp:BoundField DataField="RowNumber" HeaderText="RowNumber" />
                <asp:BoundField DataField="Flag" HeaderText="Flag" />
                <asp:BoundField DataField="BillNO" HeaderText="BillNO" />
                <asp:BoundField DataField="RowNo" HeaderText="RowNo" />
                <asp:BoundField DataField="PersonID" HeaderText="PersonID" />
                <asp:BoundField DataField="OvertimeDate" HeaderText="OvertimeDate" />
                <asp:BoundField DataField="BeginTime" HeaderText="BeginTime" />
                <asp:BoundField DataField="EndTime" HeaderText="EndTime" />
                <asp:BoundField DataField="FieldCCount" HeaderText="FieldCCount" />
                <asp:BoundField DataField="HolidayCount" HeaderText="HolidayCount" />
            </Columns>
        </asp:GridView>
        <!-- mg_id 取自網址 (尚無登入) -->
        <asp:ObjectDataSource ID="ObjectDataSource1" runat="server" TypeName="ODS_HumOverTime_DataReader" SelectMethod="Select_HumOverTime" SelectCountMethod="GetCount_HumOverTime" EnablePaging="True" SortParameterName="SortColumn">
            <SelectParameters>
                <asp:Parameter Name="SortColumn" />
                <asp:Parameter Name="startRowIndex" Type="Int32" />
                <asp:Parameter Name="maximumRows" Type="Int32" />
                <asp:QueryStringParameter Name="mg_id" QueryStringField="mg_id" />
                <asp:Parameter Name="OvertimeDate" />
                <asp:ControlParameter Name="set_ClockDate" ControlID="set_ClockDate" PropertyName="Text" DefaultValue="19110101" />
            </SelectParameters>
        </asp:ObjectDataSource>
    </form>
</body>
</html>
