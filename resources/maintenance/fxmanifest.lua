fx_version 'cerulean'
game 'gta5'

description 'Connection tracking and console moderation'

server_script 'server/Solvario.Fivem.Maintenance.Server.net.dll'
