insert into yx_templet (yx_name, yx_path) values ('blue', 'templet/blue/');
